// Stand-in for FullSerializer (JSON serializer): the called API, handing the JSON work to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer;

public sealed class fsIgnoreAttribute : Attribute { }
public sealed class fsObjectAttribute : Attribute { public Type Converter; }

/// <summary>A JSON value: null, bool, double, long, string, list or dictionary.</summary>
public sealed class fsData
{
    readonly object _v;
    public static readonly fsData Null = new fsData();
    public fsData() { }
    public fsData(bool b) { _v = b; }
    public fsData(double d) { _v = d; }
    public fsData(long l) { _v = l; }
    public fsData(string s) { _v = s; }
    public fsData(List<fsData> l) { _v = l; }
    public fsData(Dictionary<string, fsData> d) { _v = d; }
    public bool IsDictionary => _v is Dictionary<string, fsData>;
    public bool AsBool => As<bool>();
    public string AsString => As<string>();
    public List<fsData> AsList => As<List<fsData>>();
    public Dictionary<string, fsData> AsDictionary => As<Dictionary<string, fsData>>();
    T As<T>() => _v is T t ? t : throw new InvalidCastException("fsData holds " + (_v?.GetType().Name ?? "null") + ", not " + typeof(T).Name);
    internal static fsData From(JToken t)
    {
        switch (t.Type)
        {
            case JTokenType.Object: return new fsData(((JObject)t).Properties().ToDictionary(p => p.Name, p => From(p.Value)));
            case JTokenType.Array: return new fsData(t.Select(From).ToList());
            case JTokenType.Boolean: return new fsData((bool)t);
            case JTokenType.Integer: return new fsData((long)t);
            case JTokenType.Float: return new fsData((double)t);
            case JTokenType.Null: return Null;
            default: return new fsData((string)t);
        }
    }
    internal JToken ToToken()
    {
        if (_v is Dictionary<string, fsData> d) return new JObject(d.Select(kv => new JProperty(kv.Key, kv.Value.ToToken())));
        if (_v is List<fsData> l) return new JArray(l.Select(x => x.ToToken()));
        return _v == null ? JValue.CreateNull() : new JValue(_v);
    }
}

public struct fsResult
{
    List<string> _messages;
    bool _failed;
    public static readonly fsResult Success = new fsResult();
    public static fsResult Warn(string warning) => new fsResult { _messages = new List<string> { warning } };
    public static fsResult Fail(string error) => new fsResult { _messages = new List<string> { error }, _failed = true };
    public bool Failed => _failed;
    public bool Succeeded => !_failed;
    public bool HasWarnings => !_failed && _messages != null && _messages.Count > 0;
    public string FormattedMessages => _messages == null ? "" : string.Join(",\n", _messages);
    public static fsResult operator +(fsResult a, fsResult b)
        => new fsResult { _messages = (a._messages ?? new List<string>()).Concat(b._messages ?? new List<string>()).ToList(), _failed = a._failed || b._failed };
    public fsResult AssertSuccessWithoutWarnings() => Failed || HasWarnings ? throw new Exception(FormattedMessages) : this;
}

public abstract class fsDirectConverter
{
    public abstract Type ModelType { get; }
    public virtual object CreateInstance(fsData data, Type storageType) => Activator.CreateInstance(storageType, true);
    public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
    public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);
}

/// <summary>A converter that reads and writes one model type through a JSON dictionary.</summary>
public abstract class fsDirectConverter<TModel> : fsDirectConverter
{
    public override Type ModelType => typeof(TModel);
    protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);
    protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
    public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
    {
        var d = new Dictionary<string, fsData>();
        var r = DoSerialize((TModel)instance, d);
        serialized = new fsData(d);
        return r;
    }
    public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
    {
        if (!data.IsDictionary) return fsResult.Fail(GetType().Name + " expected a dictionary");
        var model = (TModel)instance;
        var r = DoDeserialize(data.AsDictionary, ref model);
        instance = model;
        return r;
    }
}

/// <summary>Serializes public fields, [SerializeField] private fields and auto-properties, minus [fsIgnore]/[NonSerialized].</summary>
public class fsSerializer
{
    fsResult _pending;
    readonly JsonSerializer _json;
    public fsSerializer()
    {
        _json = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new Resolver(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
        _json.Converters.Add(new StringEnumConverter());
        _json.Converters.Add(new ConverterAdapter(this));
    }
    /// <summary>
    /// Writes no $type entry when the object's runtime type differs from T, unlike FullSerializer,
    /// which records that type so the derived class can be rebuilt on deserialization.
    /// </summary>
    public fsResult TrySerialize<T>(T instance, out fsData data)
    {
        _pending = fsResult.Success;
        try { data = instance == null ? fsData.Null : fsData.From(JToken.FromObject(instance, _json)); }
        catch (Exception e) { data = null; return fsResult.Fail(e.Message); }
        return _pending;
    }
    public fsResult TryDeserialize<T>(fsData data, ref T instance)
    {
        object o = instance;
        var r = TryDeserialize(data, typeof(T), ref o);
        if (r.Succeeded) instance = (T)o;
        return r;
    }
    public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
    {
        _pending = fsResult.Success;
        try
        {
            var token = data.ToToken();
            var c = result == null ? null : Find(result.GetType());
            if (c != null) _pending += c.TryDeserialize(data, ref result, storageType);
            else if (result != null && !result.GetType().IsValueType && token is JObject)
                using (var reader = token.CreateReader()) _json.Populate(reader, result); // fills the given instance
            else result = token.ToObject(storageType, _json);
        }
        catch (Exception e) { return fsResult.Fail(e.Message); }
        return _pending;
    }
    internal fsDirectConverter Find(Type t)
    {
        var a = t.GetCustomAttribute<fsObjectAttribute>(true);
        if (a?.Converter == null) return null;
        return (fsDirectConverter)Activator.CreateInstance(a.Converter, true);
    }
    sealed class ConverterAdapter : JsonConverter
    {
        readonly fsSerializer _s;
        public ConverterAdapter(fsSerializer s) { _s = s; }
        public override bool CanConvert(Type t) => _s.Find(t) != null;
        public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
        {
            var c = _s.Find(t);
            var data = fsData.From(JToken.Load(reader));
            object o = existing ?? c.CreateInstance(data, t);
            _s._pending += c.TryDeserialize(data, ref o, t);
            return o;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            _s._pending += _s.Find(value.GetType()).TrySerialize(value, out fsData d, value.GetType());
            d.ToToken().WriteTo(writer);
        }
    }
    sealed class Resolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type t)
        {
            var list = new List<MemberInfo>();
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var x = t; x != null && x != typeof(object); x = x.BaseType)
            {
                foreach (var f in x.GetFields(F))
                    if (!f.IsDefined(typeof(fsIgnoreAttribute)) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.Name.Contains("k__BackingField")
                        && (f.IsPublic || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField")))
                        list.Add(f);
                foreach (var p in x.GetProperties(F))
                    if (!p.IsDefined(typeof(fsIgnoreAttribute)) && p.GetMethod != null && p.GetMethod.IsPublic && p.SetMethod != null
                        && p.GetIndexParameters().Length == 0 && x.GetField("<" + p.Name + ">k__BackingField", F) != null)
                        list.Add(p);
            }
            return list;
        }
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
        {
            var p = base.CreateProperty(member, ms);
            p.Readable = p.Writable = true;
            return p;
        }
    }
}

public static class fsJsonParser
{
    public static fsData Parse(string input)
    {
        using var reader = new JsonTextReader(new System.IO.StringReader(input)) { DateParseHandling = DateParseHandling.None };
        return fsData.From(JToken.ReadFrom(reader));
    }
}

public static class fsJsonPrinter
{
    public static string CompressedJson(fsData data) => data.ToToken().ToString(Formatting.None);
}
