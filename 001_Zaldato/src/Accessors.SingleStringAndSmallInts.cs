/*
 * Wraps single-precision floats, doubles, strings and small integer types (short, ushort, bool,
 * char, byte, sbyte) as StackValue objects that can be read back as any other primitive type. The
 * float and double classes also hold static Add, Subtract, Multiply, Divide, Negate and Compare
 * helpers. Each helper reads both operands through the As… accessor of its own precision and
 * returns a new value object, leaving the operands as they were. The small-integer classes convert
 * with plain casts and widen to an Int32Value through AsNullValue. Each Clone returns a separate
 * instance holding the same primitive, so a later SetValue on one copy does not change the other.
 */
using System;

public partial class Accessors
{
    private sealed partial class SingleValue : AccessorBase
    {
        /// <summary>
        /// Both operands are read as float, even when they hold another type, so mixed operands are
        /// converted before the addition.
        /// </summary>
        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            // When unwrap is true, the value read is the one returned by the operand's Identity()
            // call, not the operand itself.
            float leftValue = (unwrap ? left.Identity() : left).AsSingle();
            float rightValue = (unwrap ? right.Identity() : right).AsSingle();
            // Float addition never throws; an overflowing sum becomes positive or negative
            // infinity, so checkOverflow has no effect on the result here.
            return new SingleValue(leftValue + rightValue);
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            float leftValue = (unwrap ? left.Identity() : left).AsSingle();
            float rightValue = (unwrap ? right.Identity() : right).AsSingle();
            return new SingleValue(leftValue - rightValue);
        }

        /// <summary>
        /// Float division does not throw on a zero divisor: 1f/0f gives positive infinity and 0f/0f
        /// gives NaN, and either is wrapped as a normal SingleValue.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool unwrap)
        {
            float leftValue = (unwrap ? left.Identity() : left).AsSingle();
            float rightValue = (unwrap ? right.Identity() : right).AsSingle();
            return new SingleValue(leftValue / rightValue);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            float leftValue = (unwrap ? left.Identity() : left).AsSingle();
            float rightValue = (unwrap ? right.Identity() : right).AsSingle();
            return new SingleValue(leftValue * rightValue);
        }

        public static StackValue Negate(StackValue value)
        {
            return new SingleValue(-value.AsSingle());
        }

        /// <summary>
        /// Encodes the ordering of the two floats as an Int32Value: 2 when they are equal, 32 when
        /// the left is greater, and 1 in every other case.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool unwrap)
        {
            float leftValue = (unwrap ? left.Identity() : left).AsSingle();
            float rightValue = (unwrap ? right.Identity() : right).AsSingle();
            int result;
            // If either operand is NaN, both == and > are false, so the comparison falls through
            // to the result 1. For example, NaN against 0f gives 1, and 3f against 1f gives 32.
            if (leftValue == rightValue)
            {
                result = 2;
            }
            else
            {
                result = leftValue > rightValue ? 32 : 1;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// Convert.ToBoolean on a float is true for any non-zero value, including NaN and the
        /// infinities, and false for 0 and -0.
        /// </summary>
        public override bool AsBoolean()
        {
            return System.Convert.ToBoolean(this.singleValue);
        }

        public override byte AsByte()
        {
            return (byte)this.singleValue;
        }

        public override char AsChar()
        {
            // Goes through ushort so the float is first truncated to a whole UTF-16 code unit;
            // 65.7f becomes 65, which is 'A'.
            return (char)(ushort)this.singleValue;
        }

        public override StackValue Clone()
        {
            return new SingleValue(this.singleValue);
        }

        public override int AsInt32()
        {
            return (int)this.singleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)this.singleValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)this.singleValue;
        }

        public override long AsInt64()
        {
            return (long)this.singleValue;
        }

        public override ulong AsUInt64()
        {
            return (ulong)this.singleValue;
        }

        /// <summary>
        /// The branch is chosen by process pointer size. On a 4-byte process the value is narrowed
        /// to int first, because an IntPtr built from a long outside the 32-bit range throws there.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = (long)this.singleValue;
            }
            else
            {
                value = (int)this.singleValue;
            }
            return new IntPtr(value);
        }

        public override float AsSingle()
        {
            return this.singleValue;
        }

        public override double AsDouble()
        {
            // Widening float to double is exact, so this conversion loses no precision.
            return this.singleValue;
        }

        public override object AsObject()
        {
            return this.singleValue;
        }
    }

    /// <summary>
    /// Holds a double and offers the same arithmetic and comparison helpers as SingleValue, in
    /// double precision. It also adds SetValue, AsInt16, AsSByte, AsNativeInt and GetTypeCode.
    /// </summary>
    private sealed class DoubleValue : AccessorBase
    {
        private double doubleValue;

        public DoubleValue(double value)
        {
            this.doubleValue = value;
        }

        public static StackValue Add(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            // Operands of other types are converted to double here before the arithmetic, and
            // unwrap selects their Identity() result in the same way as in SingleValue.
            double leftValue = (unwrap ? left.Identity() : left).AsDouble();
            double rightValue = (unwrap ? right.Identity() : right).AsDouble();
            return new DoubleValue(leftValue + rightValue);
        }

        public static StackValue Negate(StackValue value)
        {
            return new DoubleValue(-value.AsDouble());
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            double leftValue = (unwrap ? left.Identity() : left).AsDouble();
            double rightValue = (unwrap ? right.Identity() : right).AsDouble();
            return new DoubleValue(leftValue - rightValue);
        }

        public static StackValue Divide(StackValue left, StackValue right, bool unwrap)
        {
            double leftValue = (unwrap ? left.Identity() : left).AsDouble();
            double rightValue = (unwrap ? right.Identity() : right).AsDouble();
            return new DoubleValue(leftValue / rightValue);
        }

        /// <summary>
        /// Uses the same encoding as the float Compare: 2 for equal, 32 for left greater, and 1
        /// otherwise, which includes any comparison involving NaN.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool unwrap)
        {
            double leftValue = (unwrap ? left.Identity() : left).AsDouble();
            double rightValue = (unwrap ? right.Identity() : right).AsDouble();
            int result;
            if (leftValue == rightValue)
            {
                result = 2;
            }
            else
            {
                result = leftValue > rightValue ? 32 : 1;
            }
            return new Int32Value(result);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool unwrap)
        {
            double leftValue = (unwrap ? left.Identity() : left).AsDouble();
            double rightValue = (unwrap ? right.Identity() : right).AsDouble();
            return new DoubleValue(leftValue * rightValue);
        }

        public override bool AsBoolean()
        {
            return System.Convert.ToBoolean(this.doubleValue);
        }

        public override void SetValue(object value)
        {
            // This is an unboxing cast, so the argument must be a boxed double. A boxed float or
            // int throws InvalidCastException, and null throws NullReferenceException.
            this.doubleValue = (double)value;
        }

        public override byte AsByte()
        {
            return (byte)this.doubleValue;
        }

        public override char AsChar()
        {
            return (char)(ushort)this.doubleValue;
        }

        public override StackValue Clone()
        {
            return new DoubleValue(this.doubleValue);
        }

        public override int AsInt32()
        {
            return (int)this.doubleValue;
        }

        public override short AsInt16()
        {
            return (short)this.doubleValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.doubleValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)this.doubleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)this.doubleValue;
        }

        public override long AsInt64()
        {
            return (long)this.doubleValue;
        }

        public override ulong AsUInt64()
        {
            return (ulong)this.doubleValue;
        }

        /// <summary>
        /// Unsigned counterpart of ToIntPtr. On a 4-byte process the value is narrowed through uint
        /// so that it fits a 32-bit UIntPtr.
        /// </summary>
        public override UIntPtr AsNativeInt()
        {
            ulong value;
            if (IntPtr.Size != 4)
            {
                value = (ulong)this.doubleValue;
            }
            else
            {
                value = (uint)this.doubleValue;
            }
            return new UIntPtr(value);
        }

        public override IntPtr ToIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = (long)this.doubleValue;
            }
            else
            {
                value = (int)this.doubleValue;
            }
            return new IntPtr(value);
        }

        public override float AsSingle()
        {
            // Narrowing to float rounds to the nearest float; a magnitude beyond float's range,
            // such as 1e300, becomes infinity.
            return (float)this.doubleValue;
        }

        public override double AsDouble()
        {
            return this.doubleValue;
        }

        public override object AsObject()
        {
            return this.doubleValue;
        }

        public override System.TypeCode GetTypeCode()
        {
            // Reports Double, whereas StringOperand reports Object; callers can branch on this
            // code.
            return System.TypeCode.Double;
        }
    }

    /// <summary>
    /// Holds a string reference that may be null and exposes it mainly as an object, a boolean and
    /// through ToString.
    /// </summary>
    private sealed class StringOperand : AccessorBase
    {
        private string stringValue;

        public StringOperand(string value)
        {
            this.stringValue = value;
        }

        public override bool AsBoolean()
        {
            // The truth value depends only on presence, so an empty string is true and only null
            // is false.
            return this.stringValue != null;
        }

        public override void SetValue(object value)
        {
            // Any non-null argument is stored as its Convert.ToString text, so a boxed 42 is
            // stored as "42", while null keeps the field null.
            this.stringValue = value != null ? System.Convert.ToString(value) : null;
        }

        public override object AsObject()
        {
            return this.stringValue;
        }

        public override StackValue Clone()
        {
            return new StringOperand(this.stringValue);
        }

        public override System.TypeCode GetTypeCode()
        {
            // Reports Object rather than String for a string operand.
            return System.TypeCode.Object;
        }

        public override string ToString()
        {
            // Returns the stored reference as it is, so the result can be null.
            return this.stringValue;
        }
    }

    /// <summary>
    /// Holds a 16-bit signed integer and converts it to other integer types with unchecked casts.
    /// </summary>
    private sealed class Int16Value : StackValue
    {
        private short int16Value;

        public Int16Value(short value)
        {
            this.int16Value = value;
        }

        public override byte AsByte()
        {
            // The cast keeps only the low 8 bits; 300 becomes 44 and -1 becomes 255.
            return (byte)this.int16Value;
        }

        public override StackValue Clone()
        {
            return new Int16Value(this.int16Value);
        }

        public override short AsInt16()
        {
            return this.int16Value;
        }

        public override int AsInt32()
        {
            return this.int16Value;
        }

        public override uint AsUInt32()
        {
            // A negative value is sign-extended and then reinterpreted, so -1 becomes 4294967295.
            return (uint)this.int16Value;
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt16 accepts strings and other numeric types, rounds fractional input to
            // the nearest whole number, and throws OverflowException outside -32768 to 32767.
            this.int16Value = System.Convert.ToInt16(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)this.int16Value;
        }

        public override object AsObject()
        {
            return this.int16Value;
        }

        /// <summary>
        /// Widens the value into a new Int32Value built from AsInt32. The small-integer classes in
        /// this file that define AsNullValue do the same.
        /// </summary>
        public override AccessorBase AsNullValue()
        {
            return new Int32Value(this.AsInt32());
        }

        public override System.Type AsType()
        {
            return typeof(short);
        }

        public override ushort AsUInt16()
        {
            return (ushort)this.int16Value;
        }
    }

    /// <summary>
    /// Holds a 16-bit unsigned integer. Its conversions mirror those of Int16Value, with
    /// reinterpretation when the target is signed.
    /// </summary>
    private sealed class UInt16Value : StackValue
    {
        private ushort uint16Value;

        public UInt16Value(ushort value)
        {
            this.uint16Value = value;
        }

        public override byte AsByte()
        {
            return (byte)this.uint16Value;
        }

        public override StackValue Clone()
        {
            return new UInt16Value(this.uint16Value);
        }

        public override short AsInt16()
        {
            // Values above 32767 wrap into the negative range; 40000 becomes -25536.
            return (short)this.uint16Value;
        }

        public override uint AsUInt32()
        {
            return this.uint16Value;
        }

        public override void SetValue(object value)
        {
            this.uint16Value = System.Convert.ToUInt16(value);
        }

        public override sbyte AsSByte()
        {
            // Only the low 8 bits survive, read as signed; 200 becomes -56 and 256 becomes 0.
            return (sbyte)this.uint16Value;
        }

        public override object AsObject()
        {
            return this.uint16Value;
        }

        public override AccessorBase AsNullValue()
        {
            return new Int32Value(this.AsInt32());
        }

        public override ushort AsUInt16()
        {
            return this.uint16Value;
        }

        public override System.Type AsType()
        {
            return typeof(ushort);
        }

        public override int AsInt32()
        {
            return this.uint16Value;
        }
    }

    private sealed partial class BoolValue : StackValue
    {
        /// <summary>
        /// The stored flag is read back by AsInt32 as 1 or 0, and AsNullValue wraps that number in
        /// an Int32Value.
        /// </summary>
        private bool booleanValue;

        public override StackValue Clone()
        {
            return new BoolValue(this.booleanValue);
        }

        public override object AsObject()
        {
            return this.booleanValue;
        }

        public override AccessorBase AsNullValue()
        {
            return new Int32Value(this.AsInt32());
        }

        public override int AsInt32()
        {
            return this.booleanValue ? 1 : 0;
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean treats non-zero numbers as true and parses the strings "True" and
            // "False" without regard to case; other strings throw FormatException.
            this.booleanValue = System.Convert.ToBoolean(value);
        }
    }

    /// <summary>
    /// Holds a UTF-16 code unit and exposes its numeric code through the integer accessors.
    /// </summary>
    private sealed class CharValue : StackValue
    {
        private char charValue;

        public CharValue(char value)
        {
            this.charValue = value;
        }

        public override object AsObject()
        {
            return this.charValue;
        }

        public override void SetValue(object value)
        {
            this.charValue = System.Convert.ToChar(value);
        }

        public override byte AsByte()
        {
            return (byte)this.charValue;
        }

        public override short AsInt16()
        {
            return (short)this.charValue;
        }

        public override sbyte AsSByte()
        {
            // Only the low byte survives, read as signed; 'é' (233) becomes -23.
            return (sbyte)this.charValue;
        }

        public override uint AsUInt32()
        {
            return this.charValue;
        }

        public override ushort AsUInt16()
        {
            return this.charValue;
        }

        public override StackValue Clone()
        {
            return new CharValue(this.charValue);
        }

        public override int AsInt32()
        {
            return this.charValue;
        }

        public override AccessorBase AsNullValue()
        {
            return new Int32Value(this.AsInt32());
        }
    }

    private sealed partial class ByteValue : StackValue
    {
        /// <summary>
        /// Holds an unsigned byte. Every widening accessor returns the same number, and only
        /// AsSByte can change the value.
        /// </summary>
        private byte byteValue;

        public override object AsObject()
        {
            return this.byteValue;
        }

        public override sbyte AsSByte()
        {
            // Values above 127 wrap to negative; 200 becomes -56.
            return (sbyte)this.byteValue;
        }

        public override short AsInt16()
        {
            return this.byteValue;
        }

        public override int AsInt32()
        {
            return this.byteValue;
        }

        public override StackValue Clone()
        {
            return new ByteValue(this.byteValue);
        }

        public override void SetValue(object value)
        {
            // Convert.ToByte throws OverflowException for input outside 0 to 255, so SetValue(300)
            // leaves the old value in place.
            this.byteValue = System.Convert.ToByte(value);
        }

        public override uint AsUInt32()
        {
            return this.byteValue;
        }

        public override ushort AsUInt16()
        {
            return this.byteValue;
        }

        public override byte AsByte()
        {
            return this.byteValue;
        }

        public override AccessorBase AsNullValue()
        {
            return new Int32Value(this.AsInt32());
        }
    }

    private sealed partial class SByteValue : StackValue
    {
        /// <summary>
        /// Holds a signed byte. Its unsigned accessors reinterpret negative values rather than
        /// rejecting them.
        /// </summary>
        private sbyte sbyteValue;

        public override System.Type AsType()
        {
            return typeof(sbyte);
        }

        public override uint AsUInt32()
        {
            // -1 is sign-extended to 4294967295.
            return (uint)this.sbyteValue;
        }

        public override short AsInt16()
        {
            return this.sbyteValue;
        }

        public override StackValue Clone()
        {
            return new SByteValue(this.sbyteValue);
        }

        public override ushort AsUInt16()
        {
            // -1 becomes 65535, because the cast sign-extends before dropping the upper bits.
            return (ushort)this.sbyteValue;
        }

        public override sbyte AsSByte()
        {
            return this.sbyteValue;
        }

        public override void SetValue(object value)
        {
            this.sbyteValue = System.Convert.ToSByte(value);
        }

        public override AccessorBase AsNullValue()
        {
            // Wraps whatever AsInt32 returns for this instance in a new Int32Value.
            return new Int32Value(this.AsInt32());
        }
    }
}
