using System;
using Xunit;
namespace PelmeFen.Tests {
    public class RulesTests {
        [Fact] public void ParseTakesTurkishAmountsAndRefusesZero() { Assert.Equal(125050, Rules.Parse("1250,50")); Assert.Throws<Exception>(() => Rules.Parse("0")); }
    }
}
