/*
 * Checks Big_Integer for arithmetic, comparison, division and decimal conversion past the ulong
 * limit. It also checks that a value survives its own byte form and a BinaryFormatter round trip
 * inside a SaveGameData dictionary.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void BigIntegerArithmeticGoesPastUlong()
    {
        // ulong.MaxValue is 18446744073709551615. Adding 1 gives 18446744073709551616, which no
        // ulong can hold, so the sum is right only if the addition carries past 64 bits.
        Big_Integer max = ulong.MaxValue;
        var sum = max + 1UL;

        Assert.Equal("18446744073709551616", sum.ToString());
        Assert.True(sum > max);
        Assert.True(ulong.MaxValue > new Big_Integer(5));
        Assert.Equal(max, sum - 1UL);
        Assert.Equal(new Big_Integer(1000), Big_Integer.Pow(10, 3));
        // 1000 / 3 gives 333, so the division drops the remainder.
        Assert.Equal(new Big_Integer(333), new Big_Integer(1000) / 3);
        Assert.Equal(18446744073709551616m, Big_Integer.ConvertToDecimal(sum));
    }

    [Fact]
    public void BigIntegerComesBackFromItsBytesAndFromTheBinarySave()
    {
        var value = Big_Integer.Pow(7, 40);
        Assert.Equal(value, new Big_Integer(value.getBytes()));

        var data = new SaveGameData();
        data.dictionary["money"] = value;
        var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
        new BinaryFormatter().Serialize(stream, data);
        stream.Position = 0;
        var read = (SaveGameData)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
        Assert.Equal(value, read.dictionary["money"]);
    }
}
