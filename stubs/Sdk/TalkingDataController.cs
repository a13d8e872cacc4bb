// Stand-in for the TalkingData analytics SDK's controller: not the SDK; each event is logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TalkingDataController
{
    [System.Serializable]
    public class Settings { }

    public TalkingDataController(Settings settings) { }

    public void OnEvent(string eventId, Dictionary<string, int> parameters = null) =>
        Debug.Log("TalkingData event: " + eventId + (parameters == null ? "" : " " + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value))));
}
