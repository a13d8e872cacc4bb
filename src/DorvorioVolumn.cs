/*
 * Links a slider to the shared SoundController volumes. On enable, the slider shows the stored
 * music volume. Each slider change writes the value to both the music and effect volumes. The on
 * and off icons swap when the value reaches zero or leaves it.
 */
using UnityEngine;
using UnityEngine.UI;
public class DorvorioVolumn : MonoBehaviour
{
    public Transform on,off;
    private void OnEnable() {
        this.transform.GetComponent<Slider>().value = SoundController.instance.BackgroundMusicVolume;
    }
    public void OnSliderChange(float value){
        Debug.Log("now volumn is: "+value);
        SoundController.instance.BackgroundMusicVolume = this.transform.GetComponent<Slider>().value;
        SoundController.instance.EffectSoundVolume = this.transform.GetComponent<Slider>().value;
        // The icons swap only when the value crosses zero, so changes that stay above zero leave
        // them as they are.
        if(this.on.gameObject.activeSelf&&this.transform.GetComponent<Slider>().value==0){
            this.on.gameObject.SetActive(false);
            this.off.gameObject.SetActive(true);
            return ;
        }
        if(this.off.gameObject.activeSelf&&this.transform.GetComponent<Slider>().value>0){
            this.on.gameObject.SetActive(true);
            this.off.gameObject.SetActive(false);
        }
    }
    public void closeVol(){
        this.transform.GetComponent<Slider>().value = 0;
        SoundController.instance.BackgroundMusicVolume = 0;
        SoundController.instance.EffectSoundVolume = 0;
        this.on.gameObject.SetActive(false);
        this.off.gameObject.SetActive(true);
    }
}
