/*
 * Defines typed value holders nested in CallDispatcher, one per primitive type plus string, object
 * and a wrapper around another value, which convert one stored value to whatever width the caller
 * asks for. Each holder keeps a single private field, hands it out boxed through GetValue,
 * overwrites it through SetValue, and makes a fresh holder with the same value through Unwrap.
 * Small integer holders widen to an Int32Value through AsIntermediate, and the unsigned 64-bit
 * holder widens to an Int64Value. Three static helpers do arithmetic and comparison on holders,
 * and the two compare helpers return an Int32Value of 4, 16 or 64.
 */
using System;
using System.Reflection;

public partial class CallDispatcher
{
    private sealed partial class DoubleValue : AccessorBase
    {
        /// <summary>
        /// Reads both operands as doubles and returns their difference in a new holder, for example
        /// 5.5 and 2.0 give 3.5. When boxOperands is true each operand first goes through Box() and
        /// the boxed result is read. The left operand is read before the right one.
        /// </summary>
        public static ValueNode Subtract(ValueNode left, ValueNode right, bool isChecked, bool boxOperands)
        {
            ValueNode first = boxOperands ? left.Box() : left;
            double minuend = first.AsDouble();

            ValueNode second = boxOperands ? right.Box() : right;
            double subtrahend = second.AsDouble();

            return new DoubleValue(minuend - subtrahend);
        }

        public override Type AsType()
        {
            return typeof(double);
        }

        /// <summary>
        /// Double-to-integer casts here drop the fraction toward zero, so 3.7 becomes 3 and -3.7
        /// becomes -3; the result for values outside the target range is not defined by the
        /// language.
        /// </summary>
        public override sbyte AsSByte()
        {
            return (sbyte)doubleValue;
        }

        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process, so the value is narrowed through uint there and
        /// through ulong otherwise; 3e9 yields 3000000000 on both.
        /// </summary>
        public override nuint AsNativeUInt()
        {
            if (IntPtr.Size == 4)
            {
                return new UIntPtr((uint)doubleValue);
            }

            return new UIntPtr((ulong)doubleValue);
        }

        public static ValueNode Negate(ValueNode operand)
        {
            return new DoubleValue(-operand.AsDouble());
        }

        /// <summary>
        /// Goes through ushort first because char is a 16-bit code unit, so 65.9 becomes 65 and
        /// then 'A'.
        /// </summary>
        public override char AsChar()
        {
            return (char)(ushort)doubleValue;
        }

        public override short AsInt16()
        {
            return (short)doubleValue;
        }

        public override byte AsByte()
        {
            return (byte)doubleValue;
        }

        /// <summary>
        /// Unboxes directly, so the argument must be a boxed double; a boxed int or float throws
        /// InvalidCastException.
        /// </summary>
        public override void SetValue(object value)
        {
            doubleValue = (double)value;
        }

        public override uint AsUInt32()
        {
            return (uint)doubleValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)doubleValue;
        }

        public override object GetValue()
        {
            return doubleValue;
        }

        public override double AsDouble()
        {
            return doubleValue;
        }
    }

    /// <summary>
    /// Holds a string reference, which may be null.
    /// </summary>
    private sealed class StringValue : AccessorBase
    {
        private string stringValue;

        public override ValueNode Unwrap()
        {
            return new StringValue(stringValue);
        }

        public override string ToString()
        {
            return stringValue;
        }

        public override Type AsType()
        {
            return typeof(string);
        }

        /// <summary>
        /// Reports Object rather than String, so type-code based callers treat this holder like
        /// other reference values.
        /// </summary>
        public override TypeCode ToTypeCode()
        {
            return TypeCode.Object;
        }

        public override object GetValue()
        {
            return stringValue;
        }

        /// <summary>
        /// A null argument is kept as null instead of going through Convert.ToString; any other
        /// value is formatted, which for numbers uses the current culture, so 1.5 can become "1,5".
        /// </summary>
        public override void SetValue(object value)
        {
            string text;
            if (value == null)
            {
                text = null;
            }
            else
            {
                text = Convert.ToString(value);
            }

            stringValue = text;
        }

        /// <summary>
        /// True for any non-null string, including the empty one; only null gives false.
        /// </summary>
        public override bool AsBoolean()
        {
            return stringValue != null;
        }

        public StringValue(string value)
        {
            stringValue = value;
        }
    }

    /// <summary>
    /// The 16-bit signed casts below keep the low bits of the two's-complement value, so -1 becomes
    /// 255 as a byte, 65535 as a ushort and 4294967295 as a uint.
    /// </summary>
    private sealed class Int16Value : ValueNode
    {
        private short int16Value;

        public override byte AsByte()
        {
            return (byte)int16Value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)int16Value;
        }

        public override short AsInt16()
        {
            return int16Value;
        }

        public override int AsInt32()
        {
            return int16Value;
        }

        public override ValueNode Unwrap()
        {
            return new Int16Value(int16Value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)int16Value;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        public override uint AsUInt32()
        {
            return (uint)int16Value;
        }

        public override object GetValue()
        {
            return int16Value;
        }

        /// <summary>
        /// Convert.ToInt16 throws OverflowException for values outside -32768 to 32767, such as
        /// 40000, and rounds fractional doubles to the nearest integer.
        /// </summary>
        public override void SetValue(object value)
        {
            int16Value = Convert.ToInt16(value);
        }

        public Int16Value(short value)
        {
            int16Value = value;
        }
    }

    /// <summary>
    /// Casting to narrower or signed types keeps the low bits, so 65535 becomes -1 as a short and
    /// 255 as a byte, while widening to int and uint keeps the value.
    /// </summary>
    private sealed class UInt16Value : ValueNode
    {
        private ushort uint16Value;

        public override ValueNode Unwrap()
        {
            return new UInt16Value(uint16Value);
        }

        public override ushort AsUInt16()
        {
            return uint16Value;
        }

        public override Type AsType()
        {
            return typeof(ushort);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)uint16Value;
        }

        public override byte AsByte()
        {
            return (byte)uint16Value;
        }

        public override int AsInt32()
        {
            return uint16Value;
        }

        public override short AsInt16()
        {
            return (short)uint16Value;
        }

        public override uint AsUInt32()
        {
            return uint16Value;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        public override object GetValue()
        {
            return uint16Value;
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for negative input or values above 65535.
        /// </summary>
        public override void SetValue(object value)
        {
            uint16Value = Convert.ToUInt16(value);
        }

        public UInt16Value(ushort value)
        {
            uint16Value = value;
        }
    }

    private sealed partial class BoolValue : ValueNode
    {
        /// <summary>
        /// SetValue accepts anything Convert.ToBoolean understands, such as a nonzero number or the
        /// string "true".
        /// </summary>
        private bool boolValue;

        public override void SetValue(object value)
        {
            boolValue = Convert.ToBoolean(value);
        }

        public override ValueNode Unwrap()
        {
            return new BoolValue(boolValue);
        }

        public override object GetValue()
        {
            return boolValue;
        }

        public override Type AsType()
        {
            return typeof(bool);
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        /// <summary>
        /// Maps the flag to 1 or 0, which is also what AsIntermediate wraps in an Int32Value.
        /// </summary>
        public override int AsInt32()
        {
            return boolValue ? 1 : 0;
        }
    }

    private sealed class CharValue : ValueNode
    {
        /// <summary>
        /// Integer conversions read the UTF-16 code unit, so 'A' is 65, and narrowing keeps the low
        /// bits, so 'é' (233) becomes -23 as an sbyte.
        /// </summary>
        private char charValue;

        public override ushort AsUInt16()
        {
            return charValue;
        }

        public override object GetValue()
        {
            return charValue;
        }

        public override byte AsByte()
        {
            return (byte)charValue;
        }

        public override short AsInt16()
        {
            return (short)charValue;
        }

        public override uint AsUInt32()
        {
            return charValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)charValue;
        }

        public override int AsInt32()
        {
            return charValue;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        /// <summary>
        /// Convert.ToChar throws for a string that is not exactly one character long and for
        /// numbers outside 0 to 65535.
        /// </summary>
        public override void SetValue(object value)
        {
            charValue = Convert.ToChar(value);
        }

        public override Type AsType()
        {
            return typeof(char);
        }

        public override ValueNode Unwrap()
        {
            return new CharValue(charValue);
        }

        public CharValue(char value)
        {
            charValue = value;
        }
    }

    private sealed partial class ByteValue : ValueNode
    {
        /// <summary>
        /// Every widening conversion zero-extends, while AsSByte reinterprets the bits, so 200
        /// becomes -56.
        /// </summary>
        private byte byteValue;

        public override object GetValue()
        {
            return byteValue;
        }

        public override ushort AsUInt16()
        {
            return byteValue;
        }

        public override byte AsByte()
        {
            return byteValue;
        }

        public override void SetValue(object value)
        {
            byteValue = Convert.ToByte(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)byteValue;
        }

        public override ValueNode Unwrap()
        {
            return new ByteValue(byteValue);
        }

        public override uint AsUInt32()
        {
            return byteValue;
        }

        public override short AsInt16()
        {
            return byteValue;
        }

        public override int AsInt32()
        {
            return byteValue;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        public override Type AsType()
        {
            return typeof(byte);
        }
    }

    /// <summary>
    /// Widening to signed types keeps the sign, but the unsigned conversions sign-extend, so -1
    /// becomes 255 as a byte, 65535 as a ushort and 4294967295 as a uint.
    /// </summary>
    private sealed class SByteValue : ValueNode
    {
        private sbyte sbyteValue;

        public override ValueNode Unwrap()
        {
            return new SByteValue(sbyteValue);
        }

        public override ushort AsUInt16()
        {
            return (ushort)sbyteValue;
        }

        public override int AsInt32()
        {
            return sbyteValue;
        }

        public override void SetValue(object value)
        {
            sbyteValue = Convert.ToSByte(value);
        }

        public override uint AsUInt32()
        {
            return (uint)sbyteValue;
        }

        public override byte AsByte()
        {
            return (byte)sbyteValue;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        public override sbyte AsSByte()
        {
            return sbyteValue;
        }

        public override short AsInt16()
        {
            return sbyteValue;
        }

        public override object GetValue()
        {
            return sbyteValue;
        }

        public override Type AsType()
        {
            return typeof(sbyte);
        }

        public SByteValue(sbyte value)
        {
            sbyteValue = value;
        }
    }

    /// <summary>
    /// AsInt32 reinterprets the bits, so values above int.MaxValue turn negative, and
    /// AsIntermediate inherits this: 3000000000 becomes an Int32Value of -1294967296.
    /// </summary>
    private sealed class UInt32Value : ValueNode
    {
        private uint uint32Value;

        public override short AsInt16()
        {
            return (short)uint32Value;
        }

        public override object GetValue()
        {
            return uint32Value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)uint32Value;
        }

        public override byte AsByte()
        {
            return (byte)uint32Value;
        }

        public override Type AsType()
        {
            return typeof(uint);
        }

        public override ValueNode Unwrap()
        {
            return new UInt32Value(uint32Value);
        }

        public override int AsInt32()
        {
            return (int)uint32Value;
        }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException for negative numbers or values above
        /// 4294967295.
        /// </summary>
        public override void SetValue(object value)
        {
            uint32Value = Convert.ToUInt32(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)uint32Value;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int32Value(AsInt32());
        }

        public override uint AsUInt32()
        {
            return uint32Value;
        }

        public UInt32Value(uint value)
        {
            uint32Value = value;
        }
    }

    /// <summary>
    /// Narrowing keeps the low bits, and AsIntermediate widens through AsInt64, so
    /// 18446744073709551615 becomes an Int64Value of -1.
    /// </summary>
    private sealed class UInt64Value : ValueNode
    {
        private ulong uint64Value;

        public override int AsInt32()
        {
            return (int)uint64Value;
        }

        public override short AsInt16()
        {
            return (short)uint64Value;
        }

        public override long AsInt64()
        {
            return (long)uint64Value;
        }

        public override uint AsUInt32()
        {
            return (uint)uint64Value;
        }

        public override object GetValue()
        {
            return uint64Value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)uint64Value;
        }

        public override AccessorBase AsIntermediate()
        {
            return new Int64Value(AsInt64());
        }

        public override ValueNode Unwrap()
        {
            return new UInt64Value(uint64Value);
        }

        public override void SetValue(object value)
        {
            uint64Value = Convert.ToUInt64(value);
        }

        public override byte AsByte()
        {
            return (byte)uint64Value;
        }

        public override ulong AsUInt64()
        {
            return uint64Value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)uint64Value;
        }

        public UInt64Value(ulong value)
        {
            uint64Value = value;
        }
    }

    private sealed partial class ExceptionWrapper : AccessorBase
    {
        /// <summary>
        /// Holds any object reference, including null.
        /// </summary>
        private object objectValue;

        /// <summary>
        /// Compares the stored references with reference equality, so two separately boxed equal
        /// numbers do not count as equal. Equal references, including both null, give 4; otherwise
        /// a non-null right value gives 16 without inspecting the left; a null right value with a
        /// non-null left gives 64.
        /// </summary>
        public static ValueNode Compare(ValueNode left, ValueNode right)
        {
            object first = left.GetValue();
            object second = right.GetValue();

            int result;
            if (first == second)
            {
                result = 4;
            }
            else if (second != null)
            {
                result = 16;
            }
            else
            {
                result = 64;
            }

            return new Int32Value(result);
        }

        /// <summary>
        /// True whenever a reference is held, whatever its type.
        /// </summary>
        public override bool AsBoolean()
        {
            return objectValue != null;
        }

        public override ValueNode Unwrap()
        {
            return new ExceptionWrapper(objectValue);
        }

        public override TypeCode ToTypeCode()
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
    }

    private sealed partial class BranchOperation : AccessorBase
    {
        /// <summary>
        /// The wrapped value that every numeric conversion below forwards to.
        /// </summary>
        private ValueNode inner;

        private Type targetType;

        /// <summary>
        /// Returned by GetValue and unboxed by AsPointer, separate from inner, so the two can
        /// differ.
        /// </summary>
        private object boxedValue;

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        /// <summary>
        /// At least one operand must be a BranchOperation: the left one is used if it qualifies,
        /// otherwise the right is cast and throws InvalidCastException if it is not. Its type code
        /// picks 32-bit or 64-bit reading of both operands, and isUnsigned picks how their bits are
        /// read. Equal gives 4, less gives 16, greater gives 64. For 0xFFFFFFFF against 1 on the
        /// 32-bit path, unsigned reading gives 64 while signed reading compares -1 with 1 and gives
        /// 16.
        /// </summary>
        public static ValueNode CompareValues(ValueNode left, ValueNode right, bool isUnsigned)
        {
            BranchOperation operation = left is BranchOperation ? (BranchOperation)left : (BranchOperation)right;

            int result;
            if (operation.ToTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint first = left.AsUInt32();
                    uint second = right.AsUInt32();
                    // The equality test runs first, so the <= test that follows only ever sees
                    // unequal values and acts as a strict less-than.
                    result = first == second ? 4 : (first <= second ? 16 : 64);
                }
                else
                {
                    int first = left.AsInt32();
                    int second = right.AsInt32();
                    result = first == second ? 4 : (first <= second ? 16 : 64);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong first = left.AsUInt64();
                    ulong second = right.AsUInt64();
                    result = first == second ? 4 : (first <= second ? 16 : 64);
                }
                else
                {
                    long first = left.AsInt64();
                    long second = right.AsInt64();
                    result = first == second ? 4 : (first <= second ? 16 : 64);
                }
            }

            return new Int32Value(result);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override object GetValue()
        {
            return boxedValue;
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        /// <summary>
        /// Pointer.Unbox requires boxedValue to be a System.Reflection.Pointer and throws
        /// ArgumentException for any other object.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(boxedValue);
        }

        public override nuint AsNativeUInt()
        {
            return inner.AsNativeUInt();
        }

        public override nint AsNativeInt()
        {
            return inner.AsNativeInt();
        }
    }
}
