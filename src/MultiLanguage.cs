/*
 * Five frames after Start, shows exactly one of the zh, jp and en children. A saved sysLanguage
 * value wins over the device language; any Chinese variant shows zh, Japanese shows jp, everything
 * else en.
 */
using UnityEngine;
using UniRx;

// 语言国际化
public class MultiLanguage : MonoBehaviour {
    SystemLanguage systemLanguage;

    async void Start()
    {
        await Observable.TimerFrame(5);

        systemLanguage = ES3.Load<SystemLanguage>("sysLanguage", Application.systemLanguage);

        transform.Find("zh").gameObject.SetActive(false);
        transform.Find("jp").gameObject.SetActive(false);
        transform.Find("en").gameObject.SetActive(false);

        if (systemLanguage == SystemLanguage.ChineseSimplified || systemLanguage == SystemLanguage.ChineseTraditional
        || systemLanguage == SystemLanguage.Chinese)
            transform.Find("zh").gameObject.SetActive(true);
        else if(systemLanguage == SystemLanguage.Japanese)
            transform.Find("jp").gameObject.SetActive(true);
        else
            transform.Find("en").gameObject.SetActive(true);
    }
}
