/*
 * Implements value cells for an evaluation stack: doubles, strings, signed and unsigned small
 * integers, bools, chars, object references and pointers. Each cell wraps a single field, exposes
 * it through GetValue, overwrites it through SetValue using System.Convert, copies itself through
 * Duplicate, and narrows or widens it to other integer types with explicit casts that truncate or
 * reinterpret bits in an unchecked context. AsPrimitive widens the narrow kinds to an Int32Value,
 * and ulong to a LongValue. The static Divide, Compare and Subtract helpers combine two operand
 * cells into a new result cell. PointerValue forwards its numeric conversions to an inner cell
 * rebuilt on every SetValue.
 */
using System;
using System.Reflection;

public partial class Accessors
{
    private sealed partial class DoubleValue : CellBase
    {
        /// <summary>
        /// When resolve is true, each operand is replaced by its Resolve result before conversion;
        /// otherwise the cells are converted as given. Both sides become doubles and use IEEE
        /// division, so a zero divisor gives no exception: 1.0 / 0 yields +Infinity and 0 / 0
        /// yields NaN.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool resolve)
        {
            // The left operand is resolved and converted before the right one, so any side effect
            // or exception from the left side happens first.
            StackValue dividend = resolve ? left.Resolve() : left;
            double lhsDouble = dividend.ToDouble();
            StackValue divisor = resolve ? right.Resolve() : right;
            double rhsDouble = divisor.ToDouble();

            return new DoubleValue(lhsDouble / rhsDouble);
        }

        public DoubleValue(double value)
        {
            doubleValue = value;
        }
    }

    private sealed partial class StringValue : CellBase
    {
        /// <summary>
        /// May be null; GetValue and ToString then return null as well.
        /// </summary>
        private string stringValue;

        public override object GetValue()
        {
            return stringValue;
        }
        public override Type ToType()
        {
            return typeof(string);
        }
        public override StackValue Duplicate()
        {
            return new StringValue(stringValue);
        }
        public override void SetValue(object value)
        {
            // The explicit null test keeps a null input as null, because Convert.ToString(null)
            // would produce an empty string instead.
            stringValue = value == null ? null : Convert.ToString(value);
        }
        /// <summary>
        /// Truthiness is non-null only, so an empty string still counts as true.
        /// </summary>
        public override bool ToBoolean()
        {
            return stringValue != null;
        }
        public override string ToString()
        {
            return stringValue;
        }
        /// <summary>
        /// Reports TypeCode.Object rather than TypeCode.String.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }
    }

    /// <summary>
    /// Unsigned conversions reinterpret the sign bit: a value of -1 gives 65535 from ToUInt16, 255
    /// from ToByte and 4294967295 from ToUInt32.
    /// </summary>
    private sealed class ShortValue : StackValue
    {
        private short shortValue;

        public override int ToInt32()
        {
            return shortValue;
        }
        public override void SetValue(object value)
        {
            // Convert.ToInt16 throws OverflowException for values outside the short range, such as
            // 40000, and rounds fractional inputs to the nearest integer.
            shortValue = Convert.ToInt16(value);
        }
        public override StackValue Duplicate()
        {
            return new ShortValue(shortValue);
        }
        public override byte ToByte()
        {
            return (byte)shortValue;
        }
        /// <summary>
        /// Widening to Int32Value sign-extends, so -1 stays -1.
        /// </summary>
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override Type ToType()
        {
            return typeof(short);
        }
        public override object GetValue()
        {
            return shortValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)shortValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)shortValue;
        }
        public override uint ToUInt32()
        {
            return (uint)shortValue;
        }
        public override short ToInt16()
        {
            return shortValue;
        }

        public ShortValue(short value)
        {
            shortValue = value;
        }
    }

    private sealed class UShortValue : StackValue
    {
        private ushort ushortValue;

        /// <summary>
        /// Keeps only the low 8 bits and reads them as signed: 300 becomes 44, and 200 becomes -56.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)ushortValue;
        }
        public override void SetValue(object value)
        {
            ushortValue = Convert.ToUInt16(value);
        }
        public override ushort ToUInt16()
        {
            return ushortValue;
        }
        /// <summary>
        /// Values above 32767 wrap negative: 65535 becomes -1.
        /// </summary>
        public override short ToInt16()
        {
            return (short)ushortValue;
        }
        public override object GetValue()
        {
            return ushortValue;
        }
        public override byte ToByte()
        {
            return (byte)ushortValue;
        }
        public override StackValue Duplicate()
        {
            return new UShortValue(ushortValue);
        }
        public override uint ToUInt32()
        {
            return ushortValue;
        }
        /// <summary>
        /// Zero-extends, so the widened Int32Value is never negative.
        /// </summary>
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override int ToInt32()
        {
            return ushortValue;
        }

        public UShortValue(ushort value)
        {
            ushortValue = value;
        }
    }

    private sealed partial class BoolValue : StackValue
    {
        private bool boolValue;

        public override StackValue Duplicate()
        {
            return new BoolValue(boolValue);
        }
        public override void SetValue(object value)
        {
            // Convert.ToBoolean treats any nonzero number as true and accepts strings only in the
            // form "True" or "False", ignoring case; other strings throw.
            boolValue = Convert.ToBoolean(value);
        }
        public override Type ToType()
        {
            return typeof(bool);
        }
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override object GetValue()
        {
            return boolValue;
        }
        /// <summary>
        /// AsPrimitive relies on this mapping, so true is pushed as 1 and false as 0.
        /// </summary>
        public override int ToInt32()
        {
            return boolValue ? 1 : 0;
        }
    }

    private sealed partial class CharValue : StackValue
    {
        private char charValue;

        public override void SetValue(object value)
        {
            // A string input must hold exactly one character, and a numeric input outside 0 to
            // 65535 throws.
            charValue = Convert.ToChar(value);
        }
        public override StackValue Duplicate()
        {
            return new CharValue(charValue);
        }
        /// <summary>
        /// Keeps only the low 8 bits of the UTF-16 code unit: U+0100 gives 0.
        /// </summary>
        public override byte ToByte()
        {
            return (byte)charValue;
        }
        public override int ToInt32()
        {
            return charValue;
        }
        public override uint ToUInt32()
        {
            return charValue;
        }
        public override ushort ToUInt16()
        {
            return charValue;
        }
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override sbyte ToSByte()
        {
            // Code units from 0x80 to 0xFF come out negative: U+00FF gives -1.
            return (sbyte)charValue;
        }
        public override object GetValue()
        {
            return charValue;
        }
        public override short ToInt16()
        {
            return (short)charValue;
        }
    }

    private sealed partial class ByteValue : StackValue
    {
        private byte byteValue;

        public override ushort ToUInt16()
        {
            return byteValue;
        }
        public override object GetValue()
        {
            return byteValue;
        }
        public override int ToInt32()
        {
            return byteValue;
        }
        /// <summary>
        /// Values of 128 and above come out negative: 200 gives -56.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)byteValue;
        }
        public override Type ToType()
        {
            return typeof(byte);
        }
        /// <summary>
        /// Zero-extends, so bytes widen to 0 through 255.
        /// </summary>
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override short ToInt16()
        {
            return byteValue;
        }
        public override byte ToByte()
        {
            return byteValue;
        }
        public override StackValue Duplicate()
        {
            return new ByteValue(byteValue);
        }
        public override uint ToUInt32()
        {
            return byteValue;
        }
        public override void SetValue(object value)
        {
            byteValue = Convert.ToByte(value);
        }
    }

    private sealed class SByteValue : StackValue
    {
        private sbyte sbyteValue;

        /// <summary>
        /// Negative values reinterpret as large unsigned numbers: -1 gives 4294967295 here, 65535
        /// from ToUInt16 and 255 from ToByte.
        /// </summary>
        public override uint ToUInt32()
        {
            return (uint)sbyteValue;
        }
        public override byte ToByte()
        {
            return (byte)sbyteValue;
        }
        /// <summary>
        /// Sign-extends, so -128 widens to -128.
        /// </summary>
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override object GetValue()
        {
            return sbyteValue;
        }
        public override int ToInt32()
        {
            return sbyteValue;
        }
        public override short ToInt16()
        {
            return sbyteValue;
        }
        public override void SetValue(object value)
        {
            sbyteValue = Convert.ToSByte(value);
        }
        public override ushort ToUInt16()
        {
            return (ushort)sbyteValue;
        }
        public override StackValue Duplicate()
        {
            return new SByteValue(sbyteValue);
        }
        public override sbyte ToSByte()
        {
            return sbyteValue;
        }

        public SByteValue(sbyte value)
        {
            sbyteValue = value;
        }
    }

    private sealed class UIntValue : StackValue
    {
        private uint uintValue;

        public override byte ToByte()
        {
            return (byte)uintValue;
        }
        public override object GetValue()
        {
            return uintValue;
        }
        /// <summary>
        /// Values above int.MaxValue wrap negative: 3000000000 gives -1294967296, and AsPrimitive
        /// pushes that wrapped value.
        /// </summary>
        public override int ToInt32()
        {
            return (int)uintValue;
        }
        /// <summary>
        /// Keeps only the low 16 bits: 65536 gives 0 and 65535 gives -1.
        /// </summary>
        public override short ToInt16()
        {
            return (short)uintValue;
        }
        public override StackValue Duplicate()
        {
            return new UIntValue(uintValue);
        }
        public override CellBase AsPrimitive()
        {
            return new Int32Value(ToInt32());
        }
        public override Type ToType()
        {
            return typeof(uint);
        }
        public override sbyte ToSByte()
        {
            return (sbyte)uintValue;
        }
        public override uint ToUInt32()
        {
            return uintValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)uintValue;
        }
        public override void SetValue(object value)
        {
            uintValue = Convert.ToUInt32(value);
        }

        public UIntValue(uint value)
        {
            uintValue = value;
        }
    }

    private sealed class ULongValue : StackValue
    {
        private ulong ulongValue;

        public override uint ToUInt32()
        {
            return (uint)ulongValue;
        }
        public override object GetValue()
        {
            return ulongValue;
        }
        public override StackValue Duplicate()
        {
            return new ULongValue(ulongValue);
        }
        /// <summary>
        /// Values above long.MaxValue wrap negative: ulong.MaxValue gives -1, and AsPrimitive
        /// passes that wrapped value on.
        /// </summary>
        public override long ToInt64()
        {
            return (long)ulongValue;
        }
        public override void SetValue(object value)
        {
            ulongValue = Convert.ToUInt64(value);
        }
        public override short ToInt16()
        {
            return (short)ulongValue;
        }
        /// <summary>
        /// Keeps only the low 32 bits: 4294967296 gives 0.
        /// </summary>
        public override int ToInt32()
        {
            return (int)ulongValue;
        }
        public override ushort ToUInt16()
        {
            return (ushort)ulongValue;
        }
        public override sbyte ToSByte()
        {
            return (sbyte)ulongValue;
        }
        /// <summary>
        /// Widens to a LongValue rather than an Int32Value, so all 64 bits survive the
        /// reinterpretation.
        /// </summary>
        public override CellBase AsPrimitive()
        {
            return new LongValue(ToInt64());
        }
        public override ulong ToUInt64()
        {
            return ulongValue;
        }
        public override byte ToByte()
        {
            return (byte)ulongValue;
        }

        public ULongValue(ulong value)
        {
            ulongValue = value;
        }
    }

    private sealed partial class ExceptionValue : CellBase
    {
        /// <summary>
        /// Holds any object reference, and null is allowed.
        /// </summary>
        private object objectValue;

        public override bool ToBoolean()
        {
            return objectValue != null;
        }
        /// <summary>
        /// Compares by reference only, since both values are typed as object, so two separate boxes
        /// of the same number count as different. Both null or the same reference gives 8;
        /// different references with a non-null right side give 64; a null right side with a
        /// non-null left side gives 32. The code is returned as an Int32Value.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            object leftVar = left.GetValue();
            object rightVar = right.GetValue();
            int result;
            if (leftVar == rightVar)
            {
                result = 8;
            }
            else if (rightVar != null)
            {
                result = 64;
            }
            else
            {
                result = 32;
            }
            return new Int32Value(result);
        }
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }
        public override object GetValue()
        {
            return objectValue;
        }
        public override void SetValue(object value)
        {
            objectValue = value;
        }
        public override StackValue Duplicate()
        {
            return new ExceptionValue(objectValue);
        }
    }

    private sealed partial class PointerValue : CellBase
    {
        /// <summary>
        /// Type used when boxing pointers that this cell produces, and returned by ToType.
        /// </summary>
        private Type pointerType;
        /// <summary>
        /// Cell built by FromPointer from the current pointer box; every numeric conversion below
        /// is forwarded to it.
        /// </summary>
        private StackValue inner;
        /// <summary>
        /// A System.Reflection.Pointer box, or null.
        /// </summary>
        private object pointerValue;

        /// <summary>
        /// Pointer.Unbox expects a Pointer box and throws for other objects.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            return Pointer.Unbox(pointerValue);
        }
        public override Type ToType()
        {
            return pointerType;
        }
        public override bool ToBoolean()
        {
            return pointerValue != null;
        }
        public static unsafe StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unsigned)
        {
            // Whichever operand is a PointerValue supplies the pointer type for the result, with
            // the left one preferred. If neither is, the cast fails.
            PointerValue pointer = left as PointerValue ?? (PointerValue)right;
            IntPtr difference;
            // A pointer cell reporting TypeCode.UInt32 is subtracted in 32 bits; any other code
            // uses 64 bits.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int result;
                if (unsigned)
                {
                    uint lhsUInt32 = left.ToUInt32();
                    uint rhsUInt32 = right.ToUInt32();
                    // Only the subtraction is checked; the cast back to int is not. Unchecked, 5 -
                    // 7 wraps to 4294967294 and reads as -2, while the checked path throws
                    // OverflowException instead.
                    result = checkOverflow ? (int)checked(lhsUInt32 - rhsUInt32) : (int)(lhsUInt32 - rhsUInt32);
                }
                else
                {
                    int lhsInt32 = left.ToInt32();
                    int rhsInt32 = right.ToInt32();
                    // Checked signed subtraction throws on overflow, for example int.MinValue - 1.
                    result = checkOverflow ? checked(lhsInt32 - rhsInt32) : lhsInt32 - rhsInt32;
                }
                difference = new IntPtr(result);
            }
            else
            {
                long result;
                if (unsigned)
                {
                    ulong lhsUInt64 = left.ToUInt64();
                    ulong rhsUInt64 = right.ToUInt64();
                    // Same rule as the 32-bit unsigned case, widened to 64 bits: unchecked 5 - 7
                    // reads as -2.
                    result = checkOverflow ? (long)checked(lhsUInt64 - rhsUInt64) : (long)(lhsUInt64 - rhsUInt64);
                }
                else
                {
                    long lhsInt64 = left.ToInt64();
                    long rhsInt64 = right.ToInt64();
                    result = checkOverflow ? checked(lhsInt64 - rhsInt64) : lhsInt64 - rhsInt64;
                }
                difference = new IntPtr(result);
            }

            // The difference is reboxed as a pointer of the chosen operand's type, so subtraction
            // yields a new pointer cell rather than an integer cell.
            object boxed = Pointer.Box(difference.ToPointer(), pointer.ToType());
            return new PointerValue(boxed, pointer.ToType());
        }
        /// <summary>
        /// Conversions are delegated to the inner cell, which SetValue rebuilds, so they reflect
        /// the last value assigned through SetValue.
        /// </summary>
        public override object ConvertTo(Type conversionType, bool unsigned)
        {
            return inner.ConvertTo(conversionType, unsigned);
        }
        public override double ToDouble()
        {
            return inner.ToDouble();
        }
        public override short ToInt16()
        {
            return inner.ToInt16();
        }
        public override int ToInt32()
        {
            return inner.ToInt32();
        }
        public override IntPtr ToNativeInt()
        {
            return inner.ToNativeInt();
        }
        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }
        public override object GetValue()
        {
            return pointerValue;
        }
        /// <summary>
        /// Assigns the box and rebuilds the inner cell together, so GetValue and the numeric
        /// conversions stay consistent.
        /// </summary>
        public override void SetValue(object value)
        {
            pointerValue = value;
            inner = FromPointer(value);
        }
        /// <summary>
        /// The copy shares the same pointer box object but is a separate cell, so a later SetValue
        /// on one does not affect the other.
        /// </summary>
        public override StackValue Duplicate()
        {
            return new PointerValue(pointerValue, pointerType);
        }
    }
}
