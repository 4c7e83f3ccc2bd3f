/*
 * Checks the reflection helpers that copy properties between objects and read or write one
 * property by name. The nested model types cover a Guid, a string, a nullable int, a short-based
 * enum, a list, a self-reference and a computed read-only property. SpecialItem and OtherItem add
 * a derived type and an unrelated type that shares some property names and has a long Count. The
 * tests show that values are matched by property name and converted to the target property's type.
 * Failures are reported as false and leave the object as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Util.Object;
using Xunit;

namespace Bureau.Tests.UtilTests
{
    public class ObjectHelperTests
    {
        /// <summary>
        /// The short underlying type lets a short 2, as it comes from a data row, map to Done.
        /// </summary>
        public enum StatusEnum : short { New = 0, Done = 2 }

        public class Item
        {
            public Guid ItemId { get; set; }
            public string Name { get; set; }
            public int? Count { get; set; }
            public StatusEnum Status { get; set; }
            public List<string> Tags { get; set; }
            public Item Parent { get; set; }
            /// <summary>
            /// This property has only a getter, so a path can read it but a write must fail.
            /// </summary>
            public string Display { get { return "#" + Name; } }
        }

        public class SpecialItem : Item
        {
            public string Extra { get; set; }
        }

        public class OtherItem
        {
            public string Name { get; set; }
            public long Count { get; set; }
            public string Extra { get; set; }
        }

        // How business objects are cloned, and a check list copied without its id.
        [Fact]
        public void AssignViaReflectionCopiesPropertiesByNameExceptTheExcluded()
        {
            Item source = new Item { ItemId = Guid.NewGuid(), Name = "A", Count = 3, Status = StatusEnum.Done, Tags = new List<string> { "x" } };
            Item copy = new Item();

            // Names given after the source are left out, so ItemId keeps Guid.Empty.
            ObjectHelper.AssignViaReflection(copy, source, "ItemId");

            Assert.Equal(Guid.Empty, copy.ItemId);
            Assert.Equal("A", copy.Name);
            Assert.Equal(3, copy.Count);
            Assert.Equal(StatusEnum.Done, copy.Status);
            // The list reference itself is copied, so both objects share one list.
            Assert.Same(source.Tags, copy.Tags);
        }

        [Fact]
        public void AssignViaReflectionBetweenTypesConvertsAndLimitsToTheGivenTypes()
        {
            OtherItem other = new OtherItem { Name = "B", Count = 5, Extra = "e" };
            SpecialItem special = new SpecialItem();

            // OtherItem's long Count of 5 is converted to SpecialItem's int?, and Extra is matched
            // by name even though the two types are otherwise unrelated.
            special.AssignViaReflection(other);
            Assert.Equal("B", special.Name);
            Assert.Equal(5, special.Count);
            Assert.Equal("e", special.Extra);

            SpecialItem target = new SpecialItem();
            // Passing typeof(Item) as both types limits the copy to Item's properties, so
            // SpecialItem's Extra is skipped and stays null.
            ObjectHelper.AssignViaReflection(target, special, typeof(Item), typeof(Item));
            Assert.Equal("B", target.Name);
            Assert.Null(target.Extra);
        }

        // How the DAL fills a business object from the columns of a data row.
        [Theory]
        [InlineData("Status", (short)2, "Done")]
        [InlineData("Status", "Done", "Done")]
        [InlineData("Count", 7L, "7")]
        [InlineData("Count", null, null)]
        [InlineData("ItemId", "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "3f2504e0-4f89-11d3-9a0c-0305e82c3301")]
        public void SetValueViaReflectionConvertsToThePropertyType(string column, object value, string expected)
        {
            // Count starts at 1, so the null row shows that null overwrites an existing value.
            Item item = new Item { Count = 1 };

            // The value is converted to the property's type: a short 2 and the string "Done" both
            // become StatusEnum.Done, a long 7 goes into the int? Count, null clears it, and a
            // GUID string becomes a Guid.
            Assert.True(item.SetValueViaReflection(column, value));

            object read;
            Assert.True(ObjectHelper.GetValueViaReflection(item, column, out read));
            // Reading back and formatting with the invariant culture lets every row be compared as
            // a string.
            Assert.Equal(expected, read == null ? null : Convert.ToString(read, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("NoSuchColumn", 1)]
        [InlineData("Display", "x")]    // read-only
        [InlineData("Count", "many")]   // cannot be converted
        [InlineData("Parent.Name", "x")] // the parent is null
        public void SetValueViaReflectionAnswersFalseAndLeavesTheObject(string column, object value)
        {
            Item item = new Item { Count = 1 };

            // Each row fails in its own way: an unknown name, a getter-only property, "many" that
            // cannot be turned into an int, or a null Parent on the path. None of these throws,
            // and Count stays 1.
            Assert.False(ObjectHelper.SetValueViaReflection(item, column, value));
            Assert.Equal(1, item.Count);
        }

        [Fact]
        public void DottedNamesWalkThePath()
        {
            Item item = new Item { Parent = new Item { Name = "P" } };

            object value;
            // Each dot steps one level down: Parent is read first, then Display on that object,
            // which gives "#P".
            Assert.True(item.GetValueViaReflection("Parent.Display", out value));
            Assert.Equal("#P", value);
            Assert.True(item.SetValueViaReflection("Parent.Count", 4));
            Assert.Equal(4, item.Parent.Count);
            // An unknown last name on an otherwise valid path gives false and sets the out value
            // to null.
            Assert.False(item.GetValueViaReflection("Parent.Missing", out value));
            Assert.Null(value);
        }
    }
}
