/*
 * Defines the typed value holders of an evaluation stack inside the partial ILEmitter class:
 * primitive numbers, booleans, chars, strings, plain object references, and a wrapper that
 * forwards to another stack value. Most holders keep one payload field that GetValue and SetValue
 * read and write, and Dereference builds a new holder of the same class from the current payload,
 * so a later SetValue on the copy leaves the original unchanged. AsReference on the small integer
 * holders goes through ToInt32 into an Int32Number, while the 64-bit unsigned holder goes through
 * ToInt64 into an ArithmeticFactory. DoubleValue adds checked casting and static double
 * arithmetic, and ObjectValue adds a reference comparison that returns an integer code.
 */
using System;

public partial class ILEmitter
{
    /// <summary>
    /// Double precision value on the evaluation stack
    /// </summary>
    private sealed partial class DoubleValue : ConvertibleBase
    {
        /// <summary>
        /// Truncates toward zero with no overflow check, unlike CastTo; for example 3.9 gives 3 and
        /// -3.9 gives -3.
        /// </summary>
        public override sbyte ToSByte()
        {
            return (sbyte)doublePayload;
        }

        /// <summary>
        /// Copies only the current double, so the copy and the original can then be set
        /// independently.
        /// </summary>
        public override StackValue Dereference()
        {
            return new DoubleValue(doublePayload);
        }

        /// <summary>
        /// The pointer-sized targets are tested before the switch because Type.GetTypeCode reports
        /// TypeCode.Object for IntPtr and UIntPtr, which would otherwise reach the default branch
        /// and throw. Both use checked conversion, so for example 1e30 throws OverflowException.
        /// </summary>
        public override object CastTo(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(IntPtr))
            {
                return new IntPtr(checked((long)doublePayload));
            }

            if (targetType == typeof(UIntPtr))
            {
                return new UIntPtr(checked((ulong)doublePayload));
            }

            // Every integral case below is checked, so an out-of-range value or NaN throws
            // OverflowException instead of wrapping. Add a case here before widening any target
            // type.
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    // The checked block covers both casts on the unsigned path, so -1.0 becomes -1
                    // when isUnsigned is false but throws at the uint step when it is true, and
                    // 200.0 passes the uint step and then throws at the sbyte step.
                    if (!isUnsigned)
                        return checked((sbyte)doublePayload);
                    return checked((sbyte)(uint)doublePayload);
                case TypeCode.Byte:
                    // isUnsigned is not consulted for Byte; a negative double such as -1.0 throws
                    // OverflowException here.
                    return checked((byte)doublePayload);
                case TypeCode.Int16:
                    // Same two paths as SByte: with isUnsigned set, -5.0 throws at the uint step,
                    // while 300.0 becomes 300 on either path.
                    if (!isUnsigned)
                        return checked((short)doublePayload);
                    return checked((short)(uint)doublePayload);
                case TypeCode.UInt16:
                    return checked((ushort)doublePayload);
                case TypeCode.Int32:
                    return checked((int)doublePayload);
                case TypeCode.UInt32:
                    return checked((uint)doublePayload);
                case TypeCode.Int64:
                    return checked((long)doublePayload);
                case TypeCode.UInt64:
                    return checked((ulong)doublePayload);
                // A double-to-float conversion never throws; magnitudes beyond float range become
                // infinity, and extra precision is rounded away.
                case TypeCode.Single:
                    return (float)doublePayload;
                case TypeCode.Double:
                    return doublePayload;
                default:
                    // Any other target, such as Decimal or Boolean, is rejected rather than
                    // converted.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Multiplies two stack values as doubles
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            // Both operands are read as doubles, after Unwrap when unwrap is set, so the result is
            // a DoubleValue whatever the operand types; for example 2.5 times an integer 4 gives
            // 10.0.
            double leftValue = (unwrap ? left.Unwrap() : left).ToDouble();
            double rightValue = (unwrap ? right.Unwrap() : right).ToDouble();
            return new DoubleValue(leftValue * rightValue);
        }

        /// <summary>
        /// Divides two stack values as doubles
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool unwrap)
        {
            double leftValue = (unwrap ? left.Unwrap() : left).ToDouble();
            double rightValue = (unwrap ? right.Unwrap() : right).ToDouble();
            // Floating-point division never throws, so 1.0 / 0.0 gives positive infinity and 0.0 /
            // 0.0 gives NaN.
            return new DoubleValue(leftValue / rightValue);
        }

        public override ulong ToUInt64()
        {
            // Unchecked truncation, like the other To methods here; only CastTo performs range
            // checks.
            return (ulong)doublePayload;
        }

        public override void SetValue(object value)
        {
            // This is an unboxing cast, so the argument must be a boxed double; a boxed int throws
            // InvalidCastException instead of being converted.
            doublePayload = (double)value;
        }

        public override ushort ToUInt16()
        {
            return (ushort)doublePayload;
        }

        public override bool ToBoolean()
        {
            // Convert.ToBoolean returns true for any value that is not zero, and NaN is not equal
            // to zero, so NaN gives true.
            return Convert.ToBoolean(doublePayload);
        }

        public override short ToInt16()
        {
            return (short)doublePayload;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override long ToInt64()
        {
            return (long)doublePayload;
        }

        public override char ToChar()
        {
            // Goes through ushort, so 65.0 becomes code unit 65; the fractional part is dropped
            // before the value is reinterpreted as a char.
            return (char)(ushort)doublePayload;
        }
    }

    /// <summary>
    /// String reference on the evaluation stack
    /// </summary>
    private sealed partial class StringValue : ConvertibleBase
    {
        /// <summary>
        /// May be null; SetValue keeps a null argument as null rather than turning it into text.
        /// </summary>
        private string stringValue;

        public override StackValue Dereference()
        {
            return new StringValue(stringValue);
        }

        /// <summary>
        /// Tests only the reference, so any non-null string gives true, matching
        /// ObjectValue.ToBoolean.
        /// </summary>
        public override bool ToBoolean()
        {
            return stringValue != null;
        }

        public override void SetValue(object value)
        {
            // A non-null value of any type is turned into text with Convert.ToString; for example
            // a boxed 42 is stored as "42".
            stringValue = value == null ? null : Convert.ToString(value);
        }

        public override TypeCode GetTypeCode()
        {
            // Reports TypeCode.Object rather than TypeCode.String, so callers that switch on the
            // type code treat strings like other references.
            return TypeCode.Object;
        }

        public override string ToString()
        {
            // Returns the stored reference directly, so the result is null whenever the payload is
            // null.
            return stringValue;
        }

        public override object GetValue()
        {
            return stringValue;
        }
    }

    /// <summary>
    /// 16-bit signed value on the evaluation stack
    /// </summary>
    private sealed partial class Int16Value : StackValue
    {
        private short shortValue;

        public override StackValue Dereference()
        {
            return new Int16Value(shortValue);
        }

        public override int ToInt32()
        {
            return shortValue;
        }

        public override short ToInt16()
        {
            return shortValue;
        }

        /// <summary>
        /// Sign-extends through ToInt32, so -5 is carried as the 32-bit value -5.
        /// </summary>
        public override ConvertibleBase AsReference()
        {
            return new Int32Number(ToInt32());
        }

        public override ushort ToUInt16()
        {
            // Reinterprets the bits, so -1 becomes 65535.
            return (ushort)shortValue;
        }

        public override object GetValue()
        {
            return shortValue;
        }

        public override byte ToByte()
        {
            // Keeps the low 8 bits without an overflow check, so 300 becomes 44 and -1 becomes
            // 255.
            return (byte)shortValue;
        }

        public override Type GetNativeType()
        {
            return typeof(short);
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt16 checks the range, so 40000 throws OverflowException, and a double
            // argument is rounded to the nearest integer, with halves going to the even neighbour.
            shortValue = Convert.ToInt16(value);
        }

        public override uint ToUInt32()
        {
            // Sign-extends and then reinterprets, so -1 becomes 4294967295 when no overflow check
            // is in force.
            return (uint)shortValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)shortValue;
        }
    }

    /// <summary>
    /// 16-bit unsigned value on the evaluation stack
    /// </summary>
    private sealed partial class UInt16Value : StackValue
    {
        private ushort ushortValue;

        public override short ToInt16()
        {
            // Reinterprets the bits, so 65535 becomes -1 and 32768 becomes -32768.
            return (short)ushortValue;
        }

        public override uint ToUInt32()
        {
            return ushortValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt16 checks the range, so a negative argument or one above 65535 throws
            // OverflowException.
            ushortValue = Convert.ToUInt16(value);
        }

        public override object GetValue()
        {
            return ushortValue;
        }

        public override StackValue Dereference()
        {
            return new UInt16Value(ushortValue);
        }

        public override ConvertibleBase AsReference()
        {
            // Zero-extends through ToInt32, so 65535 stays 65535; compare Int16Value, where the
            // same bits would be -1.
            return new Int32Number(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)ushortValue;
        }

        public override ushort ToUInt16()
        {
            return ushortValue;
        }

        public override int ToInt32()
        {
            return ushortValue;
        }

        public override byte ToByte()
        {
            return (byte)ushortValue;
        }
    }

    /// <summary>
    /// Boolean value on the evaluation stack
    /// </summary>
    private sealed class BoolOperand : StackValue
    {
        private bool boolValue;

        public override int ToInt32()
        {
            // Maps true to 1 and false to 0; AsReference and any caller that needs the value as an
            // integer rely on this.
            return boolValue ? 1 : 0;
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean treats any non-zero number as true and parses strings such as
            // "True" or "false"; other strings throw FormatException.
            boolValue = Convert.ToBoolean(value);
        }

        public override object GetValue()
        {
            return boolValue;
        }

        public override StackValue Dereference()
        {
            return new BoolOperand(boolValue);
        }

        public override ConvertibleBase AsReference()
        {
            return new Int32Number(ToInt32());
        }

        public override Type GetNativeType()
        {
            return typeof(bool);
        }

        public BoolOperand(bool value)
        {
            boolValue = value;
        }
    }

    /// <summary>
    /// Character value on the evaluation stack
    /// </summary>
    private sealed class CharOperand : StackValue
    {
        private char charValue;

        public override short ToInt16()
        {
            return (short)charValue;
        }

        public override int ToInt32()
        {
            return charValue;
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits of the code unit and reads them as signed, so code unit 200
            // becomes -56.
            return (sbyte)charValue;
        }

        public override ushort ToUInt16()
        {
            return charValue;
        }

        public override ConvertibleBase AsReference()
        {
            return new Int32Number(ToInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToChar accepts a numeric code in the range 0 to 65535 or a string of exactly
            // one character, and throws for anything else.
            charValue = Convert.ToChar(value);
        }

        public override object GetValue()
        {
            return charValue;
        }

        public override byte ToByte()
        {
            return (byte)charValue;
        }

        public override StackValue Dereference()
        {
            return new CharOperand(charValue);
        }

        public override uint ToUInt32()
        {
            return charValue;
        }

        public CharOperand(char value)
        {
            charValue = value;
        }
    }

    /// <summary>
    /// 8-bit unsigned value on the evaluation stack
    /// </summary>
    private sealed class ByteOperand : StackValue
    {
        private byte byteValue;

        public override sbyte ToSByte()
        {
            // Reinterprets the bits, so 200 becomes -56 and 127 stays 127.
            return (sbyte)byteValue;
        }

        public override int ToInt32()
        {
            // Zero-extends, so every byte value maps to 0 through 255.
            return byteValue;
        }

        public override short ToInt16()
        {
            return byteValue;
        }

        public override StackValue Dereference()
        {
            return new ByteOperand(byteValue);
        }

        public override object GetValue()
        {
            return byteValue;
        }

        public override byte ToByte()
        {
            return byteValue;
        }

        public override ushort ToUInt16()
        {
            return byteValue;
        }

        public override uint ToUInt32()
        {
            return byteValue;
        }

        public override ConvertibleBase AsReference()
        {
            return new Int32Number(ToInt32());
        }

        public override void SetValue(object value)
        {
            // Convert.ToByte checks the range, so 256 or -1 throws OverflowException.
            byteValue = Convert.ToByte(value);
        }

        public ByteOperand(byte value)
        {
            byteValue = value;
        }
    }

    /// <summary>
    /// 8-bit signed value on the evaluation stack
    /// </summary>
    private sealed class SByteOperand : StackValue
    {
        private sbyte sbyteValue;

        public override ConvertibleBase AsReference()
        {
            return new Int32Number(ToInt32());
        }

        public override ushort ToUInt16()
        {
            // Sign-extends and then reinterprets, so -1 becomes 65535 and -128 becomes 65408.
            return (ushort)sbyteValue;
        }

        public override byte ToByte()
        {
            // Reinterprets the bits, so -1 becomes 255.
            return (byte)sbyteValue;
        }

        public override void SetValue(object value)
        {
            sbyteValue = Convert.ToSByte(value);
        }

        public override int ToInt32()
        {
            // Sign-extends, so AsReference carries -1 as the 32-bit value -1.
            return sbyteValue;
        }

        public override StackValue Dereference()
        {
            return new SByteOperand(sbyteValue);
        }

        public override uint ToUInt32()
        {
            // Sign-extends and then reinterprets, so -1 becomes 4294967295 when no overflow check
            // is in force.
            return (uint)sbyteValue;
        }

        public override object GetValue()
        {
            return sbyteValue;
        }

        public override short ToInt16()
        {
            return sbyteValue;
        }

        public override sbyte ToSByte()
        {
            return sbyteValue;
        }

        public SByteOperand(sbyte value)
        {
            sbyteValue = value;
        }
    }

    /// <summary>
    /// 32-bit unsigned value on the evaluation stack
    /// </summary>
    private sealed class UInt32Value : StackValue
    {
        private uint uintValue;

        public override StackValue Dereference()
        {
            return new UInt32Value(uintValue);
        }

        public override void SetValue(object value)
        {
            uintValue = Convert.ToUInt32(value);
        }

        public override ushort ToUInt16()
        {
            return (ushort)uintValue;
        }

        public override int ToInt32()
        {
            // Reinterprets the bits, so values above int.MaxValue become negative; for example
            // 3000000000 becomes -1294967296.
            return (int)uintValue;
        }

        public override byte ToByte()
        {
            return (byte)uintValue;
        }

        public override Type GetNativeType()
        {
            return typeof(uint);
        }

        public override short ToInt16()
        {
            return (short)uintValue;
        }

        public override object GetValue()
        {
            return uintValue;
        }

        public override ConvertibleBase AsReference()
        {
            // Goes through ToInt32, so the reference form of 4294967295 is -1.
            return new Int32Number(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)uintValue;
        }

        public override uint ToUInt32()
        {
            return uintValue;
        }

        public UInt32Value(uint value)
        {
            uintValue = value;
        }
    }

    /// <summary>
    /// 64-bit unsigned value on the evaluation stack
    /// </summary>
    private sealed class UInt64Number : StackValue
    {
        private ulong ulongValue;

        public override short ToInt16()
        {
            // Keeps the low 16 bits and reads them as signed, so 65535 becomes -1.
            return (short)ulongValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)ulongValue;
        }

        public override StackValue Dereference()
        {
            return new UInt64Number(ulongValue);
        }

        public override byte ToByte()
        {
            return (byte)ulongValue;
        }

        public override uint ToUInt32()
        {
            // Keeps the low 32 bits, so 0x100000005 becomes 5.
            return (uint)ulongValue;
        }

        public override object GetValue()
        {
            return ulongValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt64 checks the range, so a negative argument throws OverflowException.
            ulongValue = Convert.ToUInt64(value);
        }

        public override ConvertibleBase AsReference()
        {
            // The 64-bit value is widened through ToInt64, so ulong.MaxValue is carried as -1.
            return new ArithmeticFactory(ToInt64());
        }

        public override ushort ToUInt16()
        {
            return (ushort)ulongValue;
        }

        public override ulong ToUInt64()
        {
            return ulongValue;
        }

        public override int ToInt32()
        {
            // Keeps the low 32 bits and reads them as signed, so 0xFFFFFFFF becomes -1.
            return (int)ulongValue;
        }

        public override long ToInt64()
        {
            // Reinterprets the bits, so values above long.MaxValue become negative; for example
            // ulong.MaxValue becomes -1.
            return (long)ulongValue;
        }

        public UInt64Number(ulong value)
        {
            ulongValue = value;
        }
    }

    /// <summary>
    /// Object reference on the evaluation stack
    /// </summary>
    private sealed partial class ObjectValue : ConvertibleBase
    {
        /// <summary>
        /// Holds any reference, including null or a boxed value; Dereference copies the reference,
        /// not the object it points to.
        /// </summary>
        private object objectValue;

        public override StackValue Dereference()
        {
            return new ObjectValue(objectValue);
        }

        public override void SetValue(object value)
        {
            objectValue = value;
        }

        public override bool ToBoolean()
        {
            // Tests only the reference, so a boxed zero or false still gives true.
            return objectValue != null;
        }

        public override Type GetNativeType()
        {
            return typeof(object);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override object GetValue()
        {
            return objectValue;
        }

        /// <summary>
        /// Compares two stack values by reference and returns the result flags
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            // Both sides are read through GetValue, so wrappers such as LogicalOps take part
            // through their raw object.
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            int result;
            // On object operands, == compares references, so two separate boxes that each hold 5
            // are unequal, and two null values are equal.
            if (leftValue == rightValue)
            {
                // Same reference, or both null, gives 16.
                result = 16;
            }
            else
            {
                // Different references give 1 when the right value is non-null and 2 when it is
                // null; for example a non-null left value against a null right value gives 2.
                result = rightValue != null ? 1 : 2;
            }
            return new Int32Number(result);
        }
    }

    /// <summary>
    /// Wraps another stack value together with its raw object and target type
    /// </summary>
    private sealed partial class LogicalOps : ConvertibleBase
    {
        /// <summary>
        /// The value that the numeric conversions and CastTo forward to.
        /// </summary>
        private StackValue inner;
        private Type targetType;
        /// <summary>
        /// Returned by GetValue and passed on by Dereference; it is stored separately from inner,
        /// so GetValue does not consult inner.
        /// </summary>
        private object rawObject;

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override object GetValue()
        {
            return rawObject;
        }

        public override object CastTo(Type type, bool isUnsigned)
        {
            return inner.CastTo(type, isUnsigned);
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override UIntPtr ToUIntPtr()
        {
            return inner.ToUIntPtr();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override TypeCode GetTypeCode()
        {
            // Depends only on the process pointer size, not on inner: 8-byte pointers give UInt64,
            // and 4-byte pointers give UInt32.
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        public override StackValue Dereference()
        {
            // Rebuilds the wrapper through the two-argument constructor from rawObject and
            // targetType, so inner is not handed to the copy directly.
            return new LogicalOps(rawObject, targetType);
        }

        public override IntPtr ToIntPtr()
        {
            // Forwards to inner, like the other conversions; only GetValue, GetTypeCode and
            // Dereference behave differently.
            return inner.ToIntPtr();
        }
    }
}
