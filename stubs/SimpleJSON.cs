// Stand-in for the SimpleJSON reader: the members that Layers.LoadAvatar calls, handing on to
// System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse (string json) {
            return JSONNode.Wrap (JsonDocument.Parse (json).RootElement);
        }
    }

    public class JSONNode {
        protected JsonElement element;

        internal static JSONNode Wrap (JsonElement e) {
            JSONNode node = e.ValueKind == JsonValueKind.Array ? new JSONArray () : new JSONNode ();
            node.element = e;
            return node;
        }

        public JSONNode this[string key] => element.TryGetProperty (key, out JsonElement v) ? Wrap (v) : null;
        public JSONNode this[int index] => Wrap (element[index]);

        public IEnumerable<JSONNode> Children => element.ValueKind == JsonValueKind.Array
            ? element.EnumerateArray ().Select (Wrap)
            : element.EnumerateObject ().Select (p => Wrap (p.Value));

        public JSONArray AsArray => this as JSONArray;
        /// <summary>
        /// Both these throw unless the value is a JSON number; SimpleJSON's AsInt and AsFloat parse
        /// the value's text and give 0 when that fails.
        /// </summary>
        public int AsInt => (int) element.GetDouble ();
        public float AsFloat => (float) element.GetDouble ();
        public string Value => element.ValueKind == JsonValueKind.String ? element.GetString () : element.GetRawText ();

        public static implicit operator string (JSONNode node) {
            return node?.Value;
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode> {
        public IEnumerator<JSONNode> GetEnumerator () {
            return Children.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator () {
            return GetEnumerator ();
        }
    }
}
