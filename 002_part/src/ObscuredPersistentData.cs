using CodeStage.AntiCheat.ObscuredTypes;
using VelraVel.Common.Runtime.Utils;

/// <summary>
/// A value kept in ObscuredPrefs under its id, as DataSerializer JSON. It is loaded when created
/// and written only by Save.
/// </summary>
public abstract class ObscuredPersistentData<T> where T : new()
{
    private readonly string _id;

    /// <summary>
    /// True when a value was saved under the id.
    /// </summary>
    protected bool _initialized;

    public T Data { get; protected set; }

    protected ObscuredPersistentData(string id)
    {
        _id = id;
        _initialized = ObscuredPrefs.HasKey(id);
        Data = _initialized ? DataSerializer.Deserialize<T>(ObscuredPrefs.GetString(id)) : new T();
    }

    public virtual void Save()
    {
        ObscuredPrefs.SetString(_id, DataSerializer.Serialize(Data));
        ObscuredPrefs.Save();
        _initialized = true;
    }
}
