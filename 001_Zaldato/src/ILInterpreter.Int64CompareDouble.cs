/*
 * Implements the interpreter's stack values for 64-bit integers, single-precision floats and
 * doubles. Each wrapper keeps one primitive field and overrides the StackValue accessors with
 * plain C# casts. The static helpers read their operands through those accessors and return a new
 * wrapper holding the result, so the operands are left unchanged. Int64Value gives unsigned
 * semantics by reading its stored long as ulong when a flag asks for it. CompareOperand holds a
 * float, and its comparison returns an Int32Value code instead of -1, 0 or 1.
 */
using System;

public partial class ILInterpreter
{
    private sealed partial class Int64Value : ComplexValue
    {
        public Int64Value(long value)
        {
            longValue = value;
        }

        /// <summary>
        /// When sourceUnsigned is set, the stored bits are first read as ulong, so the same long
        /// can fit or fail depending on the flag. For example, longValue -1 converted to Int32
        /// gives -1 when the flag is false, but 18446744073709551615 when it is true, and the
        /// checked cast then throws OverflowException.
        /// </summary>
        public override object ConvertTo(Type type, bool sourceUnsigned)
        {
            if (type == typeof(IntPtr))
            {
                // An unsigned source above long.MaxValue, such as stored bits of -1, throws here
                // rather than wrapping to a negative pointer.
                long value = sourceUnsigned ? checked((long)(ulong)longValue) : longValue;
                return new IntPtr(value);
            }
            if (type == typeof(UIntPtr))
            {
                // A negative signed value throws, while an unsigned source reinterprets the same
                // bits without a check.
                ulong value = sourceUnsigned ? (ulong)longValue : checked((ulong)longValue);
                return new UIntPtr(value);
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                    return sourceUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
                case TypeCode.Byte:
                    return sourceUnsigned ? checked((byte)(ulong)longValue) : checked((byte)longValue);
                case TypeCode.Int16:
                    return sourceUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
                case TypeCode.UInt16:
                    return sourceUnsigned ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
                case TypeCode.Int32:
                    return sourceUnsigned ? checked((int)(ulong)longValue) : checked((int)longValue);
                case TypeCode.UInt32:
                    return sourceUnsigned ? checked((uint)(ulong)longValue) : checked((uint)longValue);
                case TypeCode.Int64:
                    return sourceUnsigned ? checked((long)(ulong)longValue) : longValue;
                case TypeCode.UInt64:
                    // An unsigned source needs no check because the long-to-ulong cast only
                    // reinterprets the bits.
                    return sourceUnsigned ? (ulong)longValue : checked((ulong)longValue);
                case TypeCode.Double:
                    // An unsigned source of stored bits -1 becomes 1.8446744073709552E19 here, not
                    // -1.0.
                    return sourceUnsigned ? (double)(ulong)longValue : (double)longValue;
                case TypeCode.Single:
                    return sourceUnsigned ? (float)(ulong)longValue : (float)longValue;
                default:
                    // Only pointer types and the listed TypeCodes are supported; Char, Boolean
                    // and others throw ArgumentException.
                    throw new ArgumentException();
            }
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt64 rounds fractional inputs to the nearest even number, so 2.5 becomes
            // 2 and 3.5 becomes 4. It throws when the input is out of range or not convertible.
            longValue = Convert.ToInt64(value);
        }

        public override bool AsBoolean()
        {
            return longValue != 0;
        }

        public override int AsInt32()
        {
            // The cast has no checked keyword, so under default unchecked compilation it keeps
            // only the low 32 bits. For example, 0x100000002 becomes 2.
            return (int)longValue;
        }

        public static StackValue Negate(StackValue value)
        {
            // Under unchecked arithmetic, negating long.MinValue gives long.MinValue again.
            return new Int64Value(-value.AsInt64());
        }

        public override long AsInt64()
        {
            return longValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)longValue;
        }

        public override UIntPtr ToNativeUInt()
        {
            // On a 32-bit process the cast to uint keeps only the low 32 bits and zero-extends
            // them. So -1 becomes 4294967295 there, but 18446744073709551615 on a 64-bit process.
            long value = UIntPtr.Size == 4 ? (uint)longValue : longValue;
            return new UIntPtr((ulong)value);
        }

        public static StackValue And(StackValue left, StackValue right)
        {
            return new Int64Value(left.AsInt64() & right.AsInt64());
        }

        public static StackValue ShiftLeft(StackValue value, StackValue count)
        {
            // Masking limits the shift count to 0..63, so a count of 65 shifts by 1.
            return new Int64Value(value.AsInt64() << (count.AsInt32() & 63));
        }

        public override StackValue Copy()
        {
            return new Int64Value(longValue);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                // In checked mode a product above ulong.MaxValue throws OverflowException.
                // Otherwise it wraps, and the 64 result bits are stored as a long.
                result = (long)(checkOverflow ? checked(a * b) : a * b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = checkOverflow ? checked(a * b) : a * b;
            }
            return new Int64Value(result);
        }

        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                // A zero divisor throws DivideByZeroException in both branches.
                return new Int64Value((long)(left.AsUInt64() % right.AsUInt64()));
            }
            return new Int64Value(left.AsInt64() % right.AsInt64());
        }

        public override short AsInt16()
        {
            return (short)longValue;
        }

        public override StackValue Promote()
        {
            // Promotion keeps the bit pattern, so -1 becomes a UInt64Value holding ulong.MaxValue.
            return new UInt64Value((ulong)longValue);
        }

        public static StackValue OnesComplement(StackValue value)
        {
            return new Int64Value(~value.AsInt64());
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                // With checkOverflow, an unsigned subtraction where b is greater than a throws,
                // for example 1 minus 2. Without it, the same case wraps to ulong.MaxValue, which
                // is stored as -1.
                result = (long)(checkOverflow ? checked(a - b) : a - b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = checkOverflow ? checked(a - b) : a - b;
            }
            return new Int64Value(result);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)longValue;
        }

        public override char AsChar()
        {
            return (char)longValue;
        }
    }

    /// <summary>
    /// Holds a single float and reports TypeCode.Single. Its arithmetic helpers return new
    /// instances of this class, and its comparison helper returns an Int32Value.
    /// </summary>
    private sealed class CompareOperand : ComplexValue
    {
        private float floatValue;

        public CompareOperand(float value)
        {
            floatValue = value;
        }

        public static StackValue MultiplyFloats(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            // When promote is set, each operand's Promote result is read instead of the operand
            // itself. The product is computed in float precision.
            float a = (promote ? left.Promote() : left).AsSingle();
            float b = (promote ? right.Promote() : right).AsSingle();
            return new CompareOperand(a * b);
        }

        public override ushort AsUInt16()
        {
            return (ushort)floatValue;
        }

        public override object GetBoxedValue()
        {
            return floatValue;
        }

        public override short AsInt16()
        {
            return (short)floatValue;
        }

        public static StackValue NegateFloat(StackValue value)
        {
            return new CompareOperand(-value.AsSingle());
        }

        public static StackValue DivideFloats(StackValue left, StackValue right, bool promote)
        {
            float a = (promote ? left.Promote() : left).AsSingle();
            float b = (promote ? right.Promote() : right).AsSingle();
            // Division follows IEEE rules, so dividing by 0 gives Infinity or NaN instead of
            // throwing.
            return new CompareOperand(a / b);
        }

        public override float AsSingle()
        {
            return floatValue;
        }

        public override byte AsByte()
        {
            return (byte)floatValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)floatValue;
        }

        public static StackValue AddFloats(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            float a = (promote ? left.Promote() : left).AsSingle();
            float b = (promote ? right.Promote() : right).AsSingle();
            return new CompareOperand(a + b);
        }

        public override ulong AsUInt64()
        {
            return (ulong)floatValue;
        }

        public override void SetValue(object value)
        {
            floatValue = Convert.ToSingle(value);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override StackValue Copy()
        {
            return new CompareOperand(floatValue);
        }

        public override bool AsBoolean()
        {
            // The result is true for any nonzero value, including NaN, and false only for 0 and
            // -0.
            return Convert.ToBoolean(floatValue);
        }

        public override IntPtr ToNativeInt()
        {
            // On a 32-bit process the value is truncated toward zero through int before the IntPtr
            // is built.
            long value = IntPtr.Size == 4 ? (int)floatValue : (long)floatValue;
            return new IntPtr(value);
        }

        public override char AsChar()
        {
            // Going through ushort makes the char hold the truncated 16-bit integer value of the
            // float.
            return (char)(ushort)floatValue;
        }

        public override double AsDouble()
        {
            // Widening a float to double is exact, so no precision is lost here.
            return floatValue;
        }

        public override int AsInt32()
        {
            return (int)floatValue;
        }

        public static StackValue SubtractFloats(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            float a = (promote ? left.Promote() : left).AsSingle();
            float b = (promote ? right.Promote() : right).AsSingle();
            return new CompareOperand(a - b);
        }

        public static StackValue CompareFloats(StackValue left, StackValue right, bool promote)
        {
            float a = (promote ? left.Promote() : left).AsSingle();
            float b = (promote ? right.Promote() : right).AsSingle();
            int result;
            // The codes are 4 for equal, 8 for greater and 2 for less. For example, 1.5 against
            // 1.0 gives 8. A NaN operand fails both tests, so it also gives 2.
            if (a == b)
            {
                result = 4;
            }
            else if (a > b)
            {
                result = 8;
            }
            else
            {
                result = 2;
            }
            return new Int32Value(result);
        }

        public override uint AsUInt32()
        {
            return (uint)floatValue;
        }

        public override long AsInt64()
        {
            return (long)floatValue;
        }

        public override UIntPtr ToNativeUInt()
        {
            // The condition is written the other way from ToNativeInt, but the effect is the same:
            // it uses a 64-bit conversion on 64-bit processes and a uint conversion on 32-bit
            // ones.
            ulong value = IntPtr.Size != 4 ? (ulong)floatValue : (uint)floatValue;
            return new UIntPtr(value);
        }
    }

    private sealed partial class DoubleValue : ComplexValue
    {
        /// <summary>
        /// The double that this stack value holds. Every accessor and Copy read from it.
        /// </summary>
        private double doubleValue;

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override IntPtr ToNativeInt()
        {
            long value = IntPtr.Size == 4 ? (int)doubleValue : (long)doubleValue;
            return new IntPtr(value);
        }

        public override UIntPtr ToNativeUInt()
        {
            ulong value = IntPtr.Size != 4 ? (ulong)doubleValue : (uint)doubleValue;
            return new UIntPtr(value);
        }

        public override int AsInt32()
        {
            return (int)doubleValue;
        }

        public override long AsInt64()
        {
            return (long)doubleValue;
        }

        public static StackValue AddDoubles(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            // Operands are read with AsDouble after optional promotion, so float and integer
            // operands are widened before the addition.
            double a = (promote ? left.Promote() : left).AsDouble();
            double b = (promote ? right.Promote() : right).AsDouble();
            return new DoubleValue(a + b);
        }

        public override char AsChar()
        {
            // Going through ushort gives the char the truncated 16-bit integer value of the
            // double.
            return (char)(ushort)doubleValue;
        }

        public override StackValue Copy()
        {
            return new DoubleValue(doubleValue);
        }

        public static StackValue NegateDoubles(StackValue value)
        {
            return new DoubleValue(-value.AsDouble());
        }

        public override ulong AsUInt64()
        {
            // The cast truncates toward zero. It has no checked keyword, so negative or too-large
            // doubles give no overflow exception here.
            return (ulong)doubleValue;
        }
    }
}
