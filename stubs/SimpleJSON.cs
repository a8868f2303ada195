// Stand-in for the SimpleJSON library, which no registry serves: JSON.Parse and the JSONNode members
// that CDialogueInterpreter calls. Parsing is handed on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON
{
    public enum JSONNodeType { Array, Object, String, Number, NullValue, Boolean, None }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument tDoc = JsonDocument.Parse(aJSON))
                return new JSONNode(tDoc.RootElement.Clone());
        }
    }

    /// <summary>
    /// A missing key or index gives a node that equals null, with Value "" and the tag None; a JSON
    /// null also equals null and casts to a null string.
    /// </summary>
    public class JSONNode
    {
        private readonly JsonElement _element;

        internal JSONNode(JsonElement aElement)
        {
            _element = aElement;
        }

        public JSONNodeType Tag
        {
            get
            {
                switch (_element.ValueKind)
                {
                    case JsonValueKind.Array: return JSONNodeType.Array;
                    case JsonValueKind.Object: return JSONNodeType.Object;
                    case JsonValueKind.String: return JSONNodeType.String;
                    case JsonValueKind.Number: return JSONNodeType.Number;
                    case JsonValueKind.Null: return JSONNodeType.NullValue;
                    case JsonValueKind.True:
                    case JsonValueKind.False: return JSONNodeType.Boolean;
                    default: return JSONNodeType.None;
                }
            }
        }

        private bool IsNull
        {
            get { return Tag == JSONNodeType.NullValue || Tag == JSONNodeType.None; }
        }

        public int Count
        {
            get
            {
                if (Tag == JSONNodeType.Array)
                    return _element.GetArrayLength();
                return Tag == JSONNodeType.Object ? _element.EnumerateObject().Count() : 0;
            }
        }

        public JSONNode this[int aIndex]
        {
            get
            {
                bool tHas = Tag == JSONNodeType.Array && aIndex >= 0 && aIndex < Count;
                return new JSONNode(tHas ? _element[aIndex] : default);
            }
        }

        public JSONNode this[string aKey]
        {
            get
            {
                JsonElement tValue = default;
                if (Tag == JSONNodeType.Object)
                    _element.TryGetProperty(aKey, out tValue);
                return new JSONNode(tValue);
            }
        }

        /// <summary>
        /// A JSON null gives an empty Value here, where SimpleJSON's null node gives "null".
        /// </summary>
        public string Value
        {
            get
            {
                if (Tag == JSONNodeType.String)
                    return _element.GetString();
                return Tag == JSONNodeType.Number || Tag == JSONNodeType.Boolean ? _element.GetRawText() : string.Empty;
            }
        }

        /// <summary>
        /// The members of an object in file order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, JSONNode>> AsObject
        {
            // A non-object gives an empty sequence here, where SimpleJSON's AsObject gives null.
            get
            {
                if (Tag != JSONNodeType.Object)
                    return Enumerable.Empty<KeyValuePair<string, JSONNode>>();
                return _element.EnumerateObject().Select(p => new KeyValuePair<string, JSONNode>(p.Name, new JSONNode(p.Value))).ToList();
            }
        }

        public static implicit operator string(JSONNode aNode)
        {
            return ReferenceEquals(aNode, null) || aNode.IsNull ? null : aNode.Value;
        }

        public static bool operator ==(JSONNode aA, object aB)
        {
            bool tANull = ReferenceEquals(aA, null) || aA.IsNull;
            bool tBNull = aB == null || (aB is JSONNode tB && tB.IsNull);
            return tANull && tBNull || ReferenceEquals(aA, aB) && !tANull;
        }

        public static bool operator !=(JSONNode aA, object aB)
        {
            return !(aA == aB);
        }

        public override bool Equals(object aOther)
        {
            return this == aOther;
        }

        public override int GetHashCode()
        {
            return _element.GetHashCode();
        }
    }
}
