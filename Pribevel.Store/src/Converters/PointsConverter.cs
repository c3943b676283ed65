/*
 * Newtonsoft.Json converter that only reads: it turns a JSON array into a List<IPoint>,
 * deserializing each element as LocalFeatureModel.Point. Because CanWrite is false, serialization
 * skips it, and CanConvert accepts any type.
 */
using Pribevel.Shared.IO.Interfaces;
using Pribevel.Store.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Pribevel.Store.Converters
{
    public class PointsConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanRead => base.CanRead;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanWrite is false. The type will skip the converter.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The reader must be positioned on an array, since JArray.Load throws on any other
            // token; an array of two objects yields a two-item list.
            return new List<IPoint>(JArray.Load(reader).ToObject<List<LocalFeatureModel.Point>>());
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
