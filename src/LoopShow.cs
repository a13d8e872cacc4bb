/*
 * Moves two images left at speed units per second and jumps each back to flashPos once its
 * anchored x passes -1025, so the pair loops as a continuous strip.
 */
using UnityEngine;
using UniRx;

public class LoopShow : MonoBehaviour
{
    public Transform pic1,pic2;
    public float speed = 1;
    public float flashPos = 3030;
    // Update is called once per frame
    void Update()
    {
        pic1.Translate(Vector3.left * Time.deltaTime * speed);
        pic2.Translate(Vector3.left * Time.deltaTime * speed);
        if(pic1.GetComponent<RectTransform>().anchoredPosition3D.x < -1025)
        {
            pic1.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(flashPos, 0);
        }
        if(pic2.GetComponent<RectTransform>().anchoredPosition3D.x < -1025)
        {
            pic2.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(flashPos, 0);
        }
    }
}
