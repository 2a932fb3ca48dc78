/*
 * These xUnit tests fix the exact text that EntityHelper writes and check how that text is read
 * back into an entity. Reading tests pass a target as the second constructor argument and check
 * that the same object is filled and returned. The tests also cover null and empty input, bad or
 * unknown pieces, and JSON with double quotes and brackets. Round trips of awkward strings,
 * doubles, bytes, nullable, enum and Guid values are tested too.
 */
using System;
using System.Globalization;
using SelreVik.Silverlight;
using Xunit;

namespace EntityHelper.Tests
{
    /// <summary>
    /// Holds one property of each kind that the format tests use: string, int, double and byte
    /// array.
    /// </summary>
    public class Item
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public double Price { get; set; }
        public byte[] Data { get; set; }
    }

    public enum Size { Small, Large }

    /// <summary>
    /// Holds nullable, enum and Guid properties; only the round-trip test uses this class.
    /// </summary>
    public class Order
    {
        public int? Count { get; set; }
        public Size Size { get; set; }
        public Guid Id { get; set; }
    }

    public class EntityHelperTests
    {
        static Item Sample()
        {
            return new Item { Name = "pen", Count = 3, Price = 1.5, Data = new byte[] { 1, 2, 3 } };
        }

        [Fact]
        public void ToEntityString_WritesNameValuePairs()
        {
            // Setting the invariant culture makes Price print as 1.5 with a dot. The expected text
            // keeps the declaration order, puts ┋ between pairs and writes the bytes 1, 2, 3 as
            // base64.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("Name:pen┋Count:3┋Price:1.5┋Data:AQID", new EntityHelper<Item>(Sample()).ToEntityString());
            // A null string and a null array both give an empty value, and the numbers give 0.
            Assert.Equal("Name:┋Count:0┋Price:0┋Data:", new EntityHelper<Item>(new Item()).ToEntityString());
        }

        [Fact]
        public void FromEntityString_SetsTargetAndReturnsIt()
        {
            Item target = new Item();
            // Only Name and Count are given, so only those two properties are checked on the
            // target.
            Item result = new EntityHelper<Item>(new Item(), target).FromEntityString("Name:pen┋Count:3");
            Assert.Same(target, result);
            Assert.Equal("pen", target.Name);
            Assert.Equal(3, target.Count);
        }

        [Fact]
        public void ToJSON_WritesQuotedPairsInBraces()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Every value, numbers included, is wrapped in single quotes.
            Assert.Equal("{'Name':'pen','Count':'3','Price':'1.5','Data':'AQID'}", new EntityHelper<Item>(Sample()).ToJSON());
            // The comma and the apostrophe in the value are written as _x002C_ and _x0027_, while
            // the colon is kept as it is.
            Assert.Equal("{'Name':'a_x002C_b_x0027_c:d','Count':'0','Price':'0','Data':''}", new EntityHelper<Item>(new Item { Name = "a,b'c:d" }).ToJSON());
        }

        [Fact]
        public void FromJSON_SetsTargetAndReturnsIt()
        {
            Item target = new Item();
            Item result = new EntityHelper<Item>(new Item(), target).FromJSON("{'Name':'pen','Count':'3'}");
            Assert.Same(target, result);
            Assert.Equal("pen", target.Name);
            Assert.Equal(3, target.Count);
        }

        [Fact]
        public void NullEntityOrEmptyText_GiveNull()
        {
            // A null entity gives null text, and null or empty text gives null instead of the
            // target.
            Assert.Null(new EntityHelper<Item>(null).ToEntityString());
            Assert.Null(new EntityHelper<Item>(null).ToJSON());
            EntityHelper<Item> helper = new EntityHelper<Item>(new Item(), new Item());
            Assert.Null(helper.FromEntityString(null));
            Assert.Null(helper.FromEntityString(""));
            Assert.Null(helper.FromJSON(null));
            Assert.Null(helper.FromJSON(""));
        }

        [Fact]
        public void BadPieces_AreSkippedAndTheRestSet()
        {
            // The unparsable "x" leaves Count at 0, and the unknown name and the piece without a
            // colon are skipped. Pieces after these are still applied, so Name and Price are set.
            Item fromString = new EntityHelper<Item>(new Item(), new Item()).FromEntityString("Count:x┋Unknown:1┋junk┋Name:pen┋Price:2");
            Item fromJson = new EntityHelper<Item>(new Item(), new Item()).FromJSON("{'Count':'x','Unknown':'1','junk','Name':'pen','Price':'2'}");
            foreach (Item item in new[] { fromString, fromJson })
            {
                Assert.Equal(0, item.Count);
                Assert.Equal("pen", item.Name);
                Assert.Equal(2.0, item.Price);
            }
        }

        [Fact]
        public void FromJSON_ReadsDoubleQuotesBracketsAndLineBreaks()
        {
            // The reader accepts double quotes, spaces around the colon, CRLF line breaks,
            // enclosing brackets and a trailing newline.
            Item item = new EntityHelper<Item>(new Item(), new Item()).FromJSON("[{\r\n  \"Name\" : \"a b\",\r\n  \"Count\": \"7\"\r\n}]\n");
            Assert.Equal("a b", item.Name);
            Assert.Equal(7, item.Count);
        }

        [Fact]
        public void SpecialValues_RoundTripExactly()
        {
            // The name mixes quotes, a comma, an apostrophe, a colon and a space. 0.1 + 0.2 has no
            // short exact decimal form, so exact equality shows that full precision survives.
            Item source = new Item { Name = "\"a,b'c: d\"", Price = 0.1 + 0.2, Data = new byte[] { 0, 255, 62, 63 } };
            Item fromString = new EntityHelper<Item>(source, new Item()).FromEntityString(new EntityHelper<Item>(source).ToEntityString());
            Item fromJson = new EntityHelper<Item>(source, new Item()).FromJSON(new EntityHelper<Item>(source).ToJSON());
            foreach (Item item in new[] { fromString, fromJson })
            {
                Assert.Equal(source.Name, item.Name);
                Assert.Equal(source.Price, item.Price);
                Assert.Equal(source.Data, item.Data);
            }

            // Guid.NewGuid gives a different Id on each run, so no fixed value can pass by chance.
            Order order = new Order { Count = 5, Size = Size.Large, Id = Guid.NewGuid() };
            Order orderFromString = new EntityHelper<Order>(order, new Order()).FromEntityString(new EntityHelper<Order>(order).ToEntityString());
            Order orderFromJson = new EntityHelper<Order>(order, new Order()).FromJSON(new EntityHelper<Order>(order).ToJSON());
            foreach (Order item in new[] { orderFromString, orderFromJson })
            {
                Assert.Equal(order.Count, item.Count);
                Assert.Equal(order.Size, item.Size);
                Assert.Equal(order.Id, item.Id);
            }
        }
    }
}
