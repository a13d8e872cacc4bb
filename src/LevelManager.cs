/// <summary>
/// 关卡管理：记录当前关卡
/// </summary>
public class LevelManager
{
    public int nowlevel;

    public void LoadLevel(int level)
    {
        // Only records the level number; nothing is loaded here.
        nowlevel = level;
    }
}
