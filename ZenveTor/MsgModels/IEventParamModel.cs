/*
 * Reads JSON declared as the empty marker interface back into a concrete model. It picks the first
 * concrete implementing type in this assembly whose non-ignored JSON property names exactly equal
 * the object's own names. The interface attribute sends reads here, while CanWrite false leaves
 * writing to each model's normal contract. ModelResolver builds those contracts with the converter
 * cleared, so filling the chosen model does not come back into ReadJson, and it lets properties
 * with a non-public setter be filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ZenveTor.MsgModels
{
    /// <summary>
    /// 事件参数。上报失败的事件以 JSON 存入数据库，重发时读回：读回的参数按其 JSON 成员找到对应的模型类型。
    /// </summary>
    [JsonConverter(typeof(EventParamConverter))]
    public interface IEventParamModel
    {
    }

    /// <summary>
    /// Reads stored event parameters back as the model whose JSON members they are; writing is left to
    /// the models' own contracts, so the uploaded payload is unchanged.
    /// </summary>
    internal class EventParamConverter : JsonConverter
    {
        private static readonly ModelResolver Resolver = new ModelResolver();
        /// <summary>
        /// Scanned once, on first use; ties in the name match go to the earliest type in GetTypes
        /// order.
        /// </summary>
        private static readonly Type[] Models = typeof(IEventParamModel).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && !t.IsInterface && typeof(IEventParamModel).IsAssignableFrom(t)).ToArray();

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(IEventParamModel).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject json = JObject.Load(reader);
            var names = new HashSet<string>(json.Properties().Select(p => p.Name));
            // Exact set match: JSON {"a":1,"b":2} picks a model whose contract names are a and b,
            // but not one with a, b and c. No match yields null below. A concrete objectType is
            // used as is.
            Type model = objectType.IsInterface
                ? Models.FirstOrDefault(t => names.SetEquals(((JsonObjectContract)Resolver.ResolveContract(t)).Properties.Where(p => !p.Ignored).Select(p => p.PropertyName)))
                : objectType;
            return model == null ? null : json.ToObject(model, JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = Resolver }));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary> The models' own contracts, without this converter, with their internal setters writable. </summary>
        private class ModelResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                // The contract may pick up this converter from the interface attribute; clearing
                // it makes ToObject use plain object reading.
                contract.Converter = null;
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // SetMethod includes internal and private setters, which the default resolver
                // leaves read-only.
                property.Writable |= member is PropertyInfo info && info.SetMethod != null;
                return property;
            }
        }
    }
}
