// Stand-in for the 4399 payment SDK's manager (billing): only its settings, as nothing else of it is called.
public class Pay4399SdkManager
{
    [System.Serializable]
    public class Settings { }
}
