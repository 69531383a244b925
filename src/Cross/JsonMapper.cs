/*
 * Wraps LitJson's mapper, registering float and long conversions in the static constructor, which
 * C# runs before the first ToObject or ToJson call.
 */
using System;
using LitJson;

namespace Cross
{
    public class JsonMapper {
        static JsonMapper() {
            // Float values are widened to double before being written.
            LitJson.JsonMapper.RegisterExporter<float>(new ExporterFunc<float>((float obj, LitJson.JsonWriter writer) => { writer.Write(Convert.ToDouble(obj)); }));

            // JSON numbers read as double are narrowed so they can fill float members.
            LitJson.JsonMapper.RegisterImporter<double, float>(new ImporterFunc<double, float>((double input) => { return Convert.ToSingle(input); }));

            // JSON numbers read as int can fill long members; for example, 5 becomes 5L.
            LitJson.JsonMapper.RegisterImporter<int, long>(new ImporterFunc<int, long>((int input) => { return Convert.ToInt64(input); }));
        }

        public static T ToObject<T>(string json) {
            return LitJson.JsonMapper.ToObject<T>(json);
        }

        public static string ToJson(object obj) {
            return LitJson.JsonMapper.ToJson(obj);
        }
    }
}
