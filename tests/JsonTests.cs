/*
 * Tests how MiniJsonExtensions' JsonSerializer turns objects into Hashtable and ArrayList trees
 * and back, and how MiniJson parses JSON text into the same kind of tree. Item is handled field by
 * field through the [Serialize] attribute. Saved implements ISerializable and writes and reads its
 * values through SerializationInfo, logging each context it receives in a static list.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJsonExtensions;
using Xunit;

namespace Jalledex.Tests
{
    public class JsonTests
    {
        public enum Kind { None, Sword, Shield }

        public class Item
        {
            [Serialize] public int count;
            [Serialize] public float weight;
            [Serialize] public bool rare;
            [Serialize] public string title;
            [Serialize] public Kind kind;
            [Serialize] public Item inner;
            [Serialize] public int[] slots;
            [Serialize] public List<string> tags;
            /// <summary>
            /// This field has no [Serialize] attribute, so it is neither written to the tree nor
            /// read back.
            /// </summary>
            public int skipped;
        }

        class Saved : ISerializable
        {
            /// <summary>
            /// The list is static and shared by every instance, so the test that reads it clears it
            /// first.
            /// </summary>
            public static readonly List<object> Contexts = new List<object>();
            public string name;
            public int level;
            public Item item;

            public void Serialize(SerializationInfo info, object context)
            {
                Contexts.Add(context);
                info.SetValue("name", name);
                info.SetValue("level", level);
                info.SetValue("item", item);
            }

            public void Deserialize(SerializationInfo info, object context)
            {
                Contexts.Add(context);
                name = info.GetValue<string>("name");
                level = info.GetValue<int>("level");
                item = info.GetValue<Item>("item");
            }
        }

        [Fact]
        public void SerializeFieldsRoundTripThroughTheTree()
        {
            Item item = new Item
            {
                count = 3, weight = 1.5f, rare = true, title = "axe", kind = Kind.Shield, skipped = 9,
                inner = new Item { count = 1 }, slots = new[] { 4, 5 }, tags = new List<string> { "x", "y" },
            };
            Hashtable tree = (Hashtable)JsonSerializer.SerializeObject(item, null);
            // The eight keys are the eight attributed fields; the unattributed one is left out.
            Assert.Equal(8, tree.Count);
            Assert.False(tree.ContainsKey("skipped"));
            // Both the array and the List become ArrayList nodes, and the nested Item becomes a
            // Hashtable node.
            Assert.IsType<ArrayList>(tree["slots"]);
            Assert.IsType<Hashtable>(tree["inner"]);

            Item back = (Item)JsonSerializer.Deserialize(tree, typeof(Item), null);
            Assert.Equal(3, back.count);
            Assert.Equal(1.5f, back.weight);
            Assert.True(back.rare);
            Assert.Equal("axe", back.title);
            Assert.Equal(Kind.Shield, back.kind);
            Assert.Equal(1, back.inner.count);
            // The nested Item was built with no inner value, so null survives the round trip.
            Assert.Null(back.inner.inner);
            Assert.Equal(new[] { 4, 5 }, back.slots);
            Assert.Equal(new List<string> { "x", "y" }, back.tags);
            // The value 9 was never written, so the new object keeps the default of 0.
            Assert.Equal(0, back.skipped);
        }

        [Fact]
        public void DecodedJsonTextDeserializes()
        {
            object json = MiniJson.JsonDecode("{\"count\": 2, \"weight\": 0.25, \"kind\": 1, \"title\": \"b\\u00e4r\", \"slots\": [7], \"tags\": [], \"inner\": null}");
            Item item = (Item)JsonSerializer.Deserialize(json, typeof(Item), null);
            Assert.Equal(2, item.count);
            Assert.Equal(0.25f, item.weight);
            Assert.Equal(Kind.Sword, item.kind);
            Assert.Equal("bär", item.title);
            Assert.Equal(new[] { 7 }, item.slots);
            Assert.Empty(item.tags);
            Assert.Null(item.inner);
            // Malformed JSON makes JsonDecode return null instead of throwing.
            Assert.Null(MiniJson.JsonDecode("{\"count\": }"));
        }

        [Fact]
        public void SerializableWritesThroughSerializationInfoWithItsContext()
        {
            Saved.Contexts.Clear();
            object context = new object();
            // An ISerializable object becomes an ArrayList, not a Hashtable. The three SetValue
            // calls, with name null, give a two-entry list, and name still reads back as null.
            ArrayList tree = (ArrayList)JsonSerializer.SerializeObject(new Saved { name = null, level = 4, item = new Item { count = 6 } }, context);
            Assert.Equal(2, tree.Count);

            Saved back = (Saved)JsonSerializer.Deserialize(tree, typeof(Saved), context);
            Assert.Null(back.name);
            Assert.Equal(4, back.level);
            Assert.Equal(6, back.item.count);
            // Serialize and Deserialize each receive the same context object once.
            Assert.Equal(new[] { context, context }, Saved.Contexts);
        }
    }
}
