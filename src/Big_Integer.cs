/*
 * Wraps System.Numerics.BigInteger in a serializable struct so money amounts can grow past ulong.
 * Values come in through the int, long and ulong conversions or a byte array. They combine through
 * addition, subtraction, truncating division and comparisons. They leave as decimal, invariant
 * text, little-endian bytes or any IConvertible target.
 */
using System;
using System.Globalization;
using System.Numerics;

/// <summary>
/// An integer of any size, for amounts of money that outgrow ulong. Saved by BinaryFormatter and,
/// through getBytes, as Base64 text.
/// </summary>
[Serializable]
public struct Big_Integer : IConvertible
{
    /// <summary>
    /// Readonly, so every operator returns a new struct; default(Big_Integer) holds zero.
    /// </summary>
    private readonly BigInteger value;

    /// <summary>
    /// Private, for the operators and Pow, which already hold a BigInteger result.
    /// </summary>
    private Big_Integer(BigInteger value)
    {
        this.value = value;
    }

    public Big_Integer(int value)
    {
        this.value = value;
    }

    public Big_Integer(ulong value)
    {
        this.value = value;
    }

    /// <summary>
    /// Reads the bytes written by getBytes.
    /// </summary>
    public Big_Integer(byte[] bytes)
    {
        // BigInteger reads the array as little-endian two's complement, the layout ToByteArray
        // writes; a null array throws ArgumentNullException.
        value = new BigInteger(bytes);
    }

    public byte[] getBytes()
    {
        // Writes the fewest bytes that keep the sign. For example, 255 becomes {0xFF, 0x00},
        // because a lone 0xFF would read back as -1.
        return value.ToByteArray();
    }

    public static Big_Integer Pow(int value, int exponent)
    {
        // For example, Pow(10, 3) gives 1000; a negative exponent throws
        // ArgumentOutOfRangeException.
        return new Big_Integer(BigInteger.Pow(value, exponent));
    }

    public static decimal ConvertToDecimal(Big_Integer value)
    {
        // Throws OverflowException past decimal's range of about ±7.9e28.
        return (decimal)value.value;
    }

    public override string ToString()
    {
        // Invariant culture: plain digits with a leading minus and no group separators.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public override bool Equals(object obj)
    {
        // Only another boxed Big_Integer with the same value is equal; any other type gives false.
        return obj is Big_Integer && ((Big_Integer)obj).value == value;
    }

    public override int GetHashCode()
    {
        return value.GetHashCode();
    }

    public static implicit operator Big_Integer(int value)
    {
        return new Big_Integer(value);
    }

    /// <summary>
    /// There is no long constructor, so the long goes through BigInteger.
    /// </summary>
    public static implicit operator Big_Integer(long value)
    {
        return new Big_Integer(new BigInteger(value));
    }

    public static implicit operator Big_Integer(ulong value)
    {
        return new Big_Integer(value);
    }

    public static Big_Integer operator +(Big_Integer a, Big_Integer b)
    {
        return new Big_Integer(a.value + b.value);
    }

    public static Big_Integer operator -(Big_Integer a, Big_Integer b)
    {
        return new Big_Integer(a.value - b.value);
    }

    public static Big_Integer operator /(Big_Integer a, Big_Integer b)
    {
        // Truncates toward zero, so -7 / 2 gives -3; a zero divisor throws DivideByZeroException.
        return new Big_Integer(a.value / b.value);
    }

    public static bool operator ==(Big_Integer a, Big_Integer b)
    {
        return a.value == b.value;
    }

    public static bool operator !=(Big_Integer a, Big_Integer b)
    {
        return a.value != b.value;
    }

    public static bool operator <(Big_Integer a, Big_Integer b)
    {
        return a.value < b.value;
    }

    public static bool operator >(Big_Integer a, Big_Integer b)
    {
        return a.value > b.value;
    }

    public static bool operator <=(Big_Integer a, Big_Integer b)
    {
        return a.value <= b.value;
    }

    public static bool operator >=(Big_Integer a, Big_Integer b)
    {
        return a.value >= b.value;
    }

    // Convert.ToInt64 and the other Convert methods reach the value through IConvertible; an
    // amount out of the target's range throws OverflowException.
    TypeCode IConvertible.GetTypeCode() => TypeCode.Object;
    bool IConvertible.ToBoolean(IFormatProvider provider) => !value.IsZero;
    byte IConvertible.ToByte(IFormatProvider provider) => (byte)value;
    char IConvertible.ToChar(IFormatProvider provider) => (char)value;
    DateTime IConvertible.ToDateTime(IFormatProvider provider) => throw new InvalidCastException();
    decimal IConvertible.ToDecimal(IFormatProvider provider) => (decimal)value;
    /// <summary>
    /// BigInteger's cast to double gives infinity instead of throwing when the value is too large.
    /// </summary>
    double IConvertible.ToDouble(IFormatProvider provider) => (double)value;
    short IConvertible.ToInt16(IFormatProvider provider) => (short)value;
    int IConvertible.ToInt32(IFormatProvider provider) => (int)value;
    long IConvertible.ToInt64(IFormatProvider provider) => (long)value;
    sbyte IConvertible.ToSByte(IFormatProvider provider) => (sbyte)value;
    float IConvertible.ToSingle(IFormatProvider provider) => (float)value;
    /// <summary>
    /// Uses the given provider, unlike the parameterless ToString, which is always invariant.
    /// </summary>
    string IConvertible.ToString(IFormatProvider provider) => value.ToString(provider);
    /// <summary>
    /// Every target goes through decimal first, so a value past decimal's range throws even when
    /// the target is double.
    /// </summary>
    object IConvertible.ToType(Type conversionType, IFormatProvider provider) => Convert.ChangeType((decimal)value, conversionType, provider);
    ushort IConvertible.ToUInt16(IFormatProvider provider) => (ushort)value;
    uint IConvertible.ToUInt32(IFormatProvider provider) => (uint)value;
    ulong IConvertible.ToUInt64(IFormatProvider provider) => (ulong)value;
}
