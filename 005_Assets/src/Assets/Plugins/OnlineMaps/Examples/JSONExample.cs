/*
 * Shows a JSON round trip in a Unity component. Start fills a RandomNode tree with random sample
 * data and turns it into a JsonNode2 through JsonReader.WrapNode. It logs that node's string form,
 * then parses the string back. Most demo methods then log results from that one parsed node: full
 * conversion, path selection, partial conversion, value reads and iteration. DeserializeFromString
 * works on the string instead, and BuildDynamically assembles a separate JsonObject by hand. The
 * component keeps no fields, so nothing is shared between calls except what Start passes along.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SylaRa.OnlineMapsExamples
{
    [AddComponentMenu("SylaRa/Online Maps/Examples (API Usage)/JSONExample")]
    public class JSONExample : MonoBehaviour
    {
        private JsonNode2 SerializeData(RandomNode data)
        {
            return JsonReader.WrapNode(data);
        }

        private JsonNode2 ParseJson(string json)
        {
            return JsonReader.ParseNodeC(json);
        }

        private void DeserializeFromString(string json)
        {
            // Works from the raw text rather than the parsed node. For data from
            // CreateHelloWorldNode, the original Items array held 5 to 9 entries.
            Debug.Log(JsonReader.Deserialize<RandomNode>(json).Items.Length);
        }

        private void FullDeserialization(JsonNode2 node)
        {
            Debug.Log(node.ConvertTo<RandomNode>().Label);
            // Indexing [0] throws if ListItems comes back null or empty, so this line needs the
            // parsed JSON to yield at least one list entry.
            Debug.Log(node.ConvertTo<ListContainer>().ListItems[0].Label);
        }

        private void SelectNodes(JsonNode2 node)
        {
            Debug.Log(node["text"].As<string>());
            Debug.Log(node["items/1"].ToString());
            Debug.Log(node["items/0/x"].As<int>());
            Debug.Log(node["items/*/name"].ToString());
            Debug.Log(node["//id"].ToString());
        }

        private void PartialDeserialization(JsonNode2 node)
        {
            // The path is read on the parsed node, and only the selected part is converted, not
            // the whole tree.
            Debug.Log(node["items"].ConvertTo<List<RandomItem>>().Count);
            Debug.Log(node["//subItems"].ConvertTo<RandomTag[]>().Length);
        }

        private void GetValues(JsonNode2 node)
        {
            node["text"].GetValue<string>();
            node.GetValueOrDefault<string>("text");
            node.As<string>("text");

            Debug.Log(node["text"].As<string>());
            Debug.Log(node["listItems/0/x"].GetValue<int>());
            Debug.Log(node["listItems/0/y"].GetValue<string>());
        }

        private void IterateNodes(JsonNode2 node)
        {
            foreach (JsonNode2 item in node["items"]) Debug.Log(item.GetValueOrDefault<int>("x"));
            // The as-cast gives null when the root is not a JsonObject, and reading Entries on
            // null then throws a NullReferenceException, so this line needs an object at the root.
            foreach (KeyValuePair<string, JsonNode2> pair in (node as JsonObject).Entries) Debug.Log(pair.Key);
        }

        public void Start()
        {
            RandomNode data = RandomNode.CreateHelloWorldNode();
            JsonNode2 jsonNode = SerializeData(data);
            // The text made here is both logged and reparsed below, so every demo that takes
            // jsonNode sees the parsed text rather than the wrapped RandomNode.
            string json = jsonNode.ToString();

            Debug.Log(json);

            jsonNode = ParseJson(json);

            FullDeserialization(jsonNode);
            DeserializeFromString(json);
            SelectNodes(jsonNode);
            PartialDeserialization(jsonNode);
            GetValues(jsonNode);
            IterateNodes(jsonNode);
            BuildDynamically();
        }

        private void BuildDynamically()
        {
            // Builds an object unrelated to the data from Start, and logs its string form at the
            // end.
            JsonObject container = new JsonObject();
            container.Set("text", new DataValue("Hello"));
            container.Set("text2", new DataValue("World", DataValue.ValueKind.STRING));
            NodeSet childArray = new NodeSet();
            container.Set("childs", childArray);
            childArray.AddChild(new DataValue(255));
            JsonObject child2 = new JsonObject();
            child2.Set("text3", new DataValue("Another Node text"));
            child2.Set("text", new DataValue("This value will be ignored in rootNode, because it already has a node with the text key."));

            container.MergeNode(child2, false);
            container.AppendObject(new IndexedItem<int, int, RandomItem>(123, 456, RandomItem.MakeXItem()));

            Debug.Log(container.ToString());
        }

        public class RandomNode
        {
            public RandomItem[] Items;
            public List<RandomItem> Children;
            public string Label;

            public static RandomNode CreateHelloWorldNode()
            {
                RandomNode rootObject = new RandomNode();
                rootObject.Label = "Hello World";

                // Unity's integer Range excludes its max, so this gives 5 to 9 items. The Range(3,
                // 7) call below likewise gives 3 to 6 children.
                int itemCount = UnityEngine.Random.Range(5, 10);
                rootObject.Items = new RandomItem[itemCount];
                for (int i = 0; i < itemCount; i++) rootObject.Items[i] = RandomItem.MakeXItem();

                int childCount = UnityEngine.Random.Range(3, 7);
                rootObject.Children = new List<RandomItem>();
                for (int i = 0; i < childCount; i++) rootObject.Children.Add(RandomItem.MakeXItem());

                return rootObject;
            }
        }

        public class ListContainer
        {
            [JsonReader.JsonAlias(new string[] { "listItems" })]
            public List<RandomItem> ListItems;
        }

        public class RandomItem
        {
            public string Label;
            public int Prefix;
            public int Suffix;
            public List<RandomTag> Tags;

            public static RandomItem MakeXItem()
            {
                RandomItem arrItem = new RandomItem();

                // Prefix falls in 0 to 999 and Suffix in -100 to 99. For example, Prefix 42 and
                // Suffix -7 give the Label "42x-7".
                arrItem.Prefix = UnityEngine.Random.Range(0, 1000);
                arrItem.Suffix = UnityEngine.Random.Range(-100, 100);
                arrItem.Label = arrItem.Prefix.ToString() + "x" + arrItem.Suffix.ToString();

                // The exclusive upper bound means each item gets either 3 or 4 tags.
                int columnConfig = UnityEngine.Random.Range(3, 5);

                arrItem.Tags = new List<RandomTag>();
                for (int c = 0; c < columnConfig; c++) arrItem.Tags.Add(RandomTag.MakeItem2Tag());

                return arrItem;
            }
        }

        public struct RandomTag
        {
            public string Text;
            public double Latitude;
            public float Longitude;
            public long Code;

            public static RandomTag MakeItem2Tag()
            {
                RandomTag jsonItemLocation; jsonItemLocation = new RandomTag();
                // The float overload of Range includes both ends, so Latitude lies from 0 to 1,
                // and the float result is widened to double.
                jsonItemLocation.Latitude = UnityEngine.Random.Range(0.0f, 1.0f);
                jsonItemLocation.Longitude = UnityEngine.Random.Range(-100.0f, 100.0f);
                // The integer call gives 5 to 9999, which is widened to long. For example, Code 37
                // gives the Text "37 item2".
                jsonItemLocation.Code = UnityEngine.Random.Range(5, 10000);

                jsonItemLocation.Text = jsonItemLocation.Code.ToString() + " item2";

                return jsonItemLocation;
            }
        }
    }
}
