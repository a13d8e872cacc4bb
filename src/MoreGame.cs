/*
 * Opens the URL set in the inspector through Application.OpenURL.
 */
using UnityEngine;

public class MoreGame : MonoBehaviour
{
    [System.Serializable]
    public class Setting
    {
        public string url;
    }

    public Setting _st;

    public void OpenUrl()
    {
        Application.OpenURL(_st.url);
    }
}
