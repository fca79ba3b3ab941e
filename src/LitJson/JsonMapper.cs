/*
 * Declares delegates that write objects to a JsonWriter or convert input values. Each comes in an
 * untyped internal form and a generic public form. It also declares an internal struct that groups
 * one member's reflection data.
 */
using System.Reflection;

namespace LitJson
{
    internal delegate void ExporterFunc (object obj, JsonWriter writer);

    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);

    internal delegate object ImporterFunc (object input);

    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);

    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool IsField;
        public System.Type Type;
    }
}
