/// <summary>
/// How many times the bike crashed in a level.
/// </summary>
public class LevelDeathCount : ObscuredPersistentData<int>
{
    public LevelDeathCount(string levelId) : base(levelId + "-deaths") {}

    public void Increment()
    {
        Data++;
    }
}
