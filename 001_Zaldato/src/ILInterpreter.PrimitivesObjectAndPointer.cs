/*
 * Defines the interpreter's stack value wrappers for doubles, strings, the small and unsigned
 * integer types, bools, chars, object references and pointers. Each wrapper holds one field and
 * converts it to other primitive widths with C# casts. AsComplex widens the small integers to an
 * Int32Value and the 64-bit unsigned value to an Int64Value. The static double helpers promote
 * their operands when asked, read them as doubles and return a new wrapper. The Compare helpers
 * report their outcome as an Int32Value holding 4, 8 or 2. SetValue refills a wrapper in place
 * from a boxed object, while Copy builds a new wrapper around the same field value.
 */
using System;
using System.Reflection;

public partial class ILInterpreter
{
    private sealed partial class DoubleValue : ComplexValue
    {
        /// <summary>
        /// When promote is set, each operand is passed through Promote before it is read as a
        /// double; otherwise AsDouble is called on it directly. The product is always returned as a
        /// new DoubleValue, so 3 times 0.5 yields 1.5.
        /// </summary>
        public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            StackValue leftOperand = promote ? left.Promote() : left;
            double leftValue = leftOperand.AsDouble();
            StackValue rightOperand = promote ? right.Promote() : right;
            double rightValue = rightOperand.AsDouble();
            return new DoubleValue(leftValue * rightValue);
        }

        public override byte AsByte()
        {
            // The cast drops the fractional part toward zero, so 3.9 becomes 3.
            return (byte)doubleValue;
        }

        public override uint AsUInt32()
        {
            return (uint)doubleValue;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)doubleValue;
        }

        public override bool AsBoolean()
        {
            // Convert.ToBoolean gives true for any non-zero double; both 0.0 and -0.0 give false.
            return Convert.ToBoolean(doubleValue);
        }

        /// <summary>
        /// Operand order matters: left minus right, so 5 and 2 give 3, not -3.
        /// </summary>
        public static StackValue Subtract(StackValue left, StackValue right, bool checkOverflow, bool promote)
        {
            StackValue leftOperand = promote ? left.Promote() : left;
            double leftValue = leftOperand.AsDouble();
            StackValue rightOperand = promote ? right.Promote() : right;
            double rightValue = rightOperand.AsDouble();
            return new DoubleValue(leftValue - rightValue);
        }

        public override object GetBoxedValue()
        {
            return doubleValue;
        }

        public override void SetValue(object value)
        {
            // The argument must be a boxed double, because unboxing a boxed float or int throws
            // InvalidCastException.
            doubleValue = (double)value;
        }

        /// <summary>
        /// Returns 4 when the values are equal, 8 when the left value is greater and 2 otherwise,
        /// so 1.0 against 2.0 gives 2. A NaN on either side fails both tests and also ends in 2.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right, bool promote)
        {
            StackValue leftOperand = promote ? left.Promote() : left;
            double leftValue = leftOperand.AsDouble();
            StackValue rightOperand = promote ? right.Promote() : right;
            double rightValue = rightOperand.AsDouble();
            int result;
            if (leftValue == rightValue)
            {
                result = 4;
            }
            else if (leftValue > rightValue)
            {
                result = 8;
            }
            else
            {
                result = 2;
            }
            return new Int32Value(result);
        }

        public static StackValue Divide(StackValue left, StackValue right, bool promote)
        {
            StackValue leftOperand = promote ? left.Promote() : left;
            double leftValue = leftOperand.AsDouble();
            StackValue rightOperand = promote ? right.Promote() : right;
            double rightValue = rightOperand.AsDouble();
            // Floating division does not throw on zero: 1 divided by 0 gives positive infinity,
            // and 0 divided by 0 gives NaN.
            return new DoubleValue(leftValue / rightValue);
        }

        public override double AsDouble()
        {
            return doubleValue;
        }

        public override short AsInt16()
        {
            return (short)doubleValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)doubleValue;
        }

        public override float AsSingle()
        {
            // Narrowing rounds to the nearest float, and doubles beyond the float range become
            // infinity.
            return (float)doubleValue;
        }
    }

    /// <summary>
    /// Wraps a string reference, and the reference may be null throughout.
    /// </summary>
    private sealed class StringValue : ComplexValue
    {
        private string text;

        public override bool AsBoolean()
        {
            // Only a null reference is false; an empty string still counts as true.
            return text != null;
        }

        public override void SetValue(object value)
        {
            // Null stays null instead of going through Convert.ToString, and any other value is
            // formatted, so a boxed 42 becomes "42".
            text = value == null ? null : Convert.ToString(value);
        }

        public override object GetBoxedValue()
        {
            return text;
        }

        public override StackValue Copy()
        {
            // The new wrapper shares the same string instance, which is enough because strings
            // cannot be mutated.
            return new StringValue(text);
        }

        public override string ToString()
        {
            return text;
        }

        public override TypeCode GetTypeCode()
        {
            // Reports Object rather than String as its type code.
            return TypeCode.Object;
        }

        public StringValue(string text)
        {
            this.text = text;
        }
    }

    private sealed class Int16Value : StackValue
    {
        private short value;

        public override void SetValue(object value)
        {
            // Convert.ToInt16 throws OverflowException for out-of-range input such as 40000.
            this.value = Convert.ToInt16(value);
        }

        public override byte AsByte()
        {
            // Keeps the low 8 bits, so -1 becomes 255 and 300 becomes 44.
            return (byte)value;
        }

        public override ushort AsUInt16()
        {
            // Reinterprets the bits, so -1 becomes 65535.
            return (ushort)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override StackValue Copy()
        {
            return new Int16Value(value);
        }

        public override ComplexValue AsComplex()
        {
            // Widening goes through AsInt32, which keeps the sign, so -5 stays -5.
            return new Int32Value(AsInt32());
        }

        public override uint AsUInt32()
        {
            // The value is sign-extended and then read as unsigned, so -1 becomes 4294967295.
            return (uint)value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public override short AsInt16()
        {
            return value;
        }

        public Int16Value(short value)
        {
            this.value = value;
        }
    }

    private sealed class UInt16Value : StackValue
    {
        private ushort value;

        public override object GetBoxedValue()
        {
            return value;
        }

        public override StackValue Copy()
        {
            return new UInt16Value(value);
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override Type GetValueType()
        {
            // Reports ushort even though AsComplex hands out an Int32Value.
            return typeof(ushort);
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override short AsInt16()
        {
            // Values above 32767 wrap around, so 65535 becomes -1.
            return (short)value;
        }

        public override ComplexValue AsComplex()
        {
            // Zero-extends, so 65535 stays 65535 in the resulting Int32Value.
            return new Int32Value(AsInt32());
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToUInt16(value);
        }

        public UInt16Value(ushort value)
        {
            this.value = value;
        }
    }

    private sealed partial class BoolValue : StackValue
    {
        private bool value;

        public override StackValue Copy()
        {
            return new BoolValue(value);
        }

        public override int AsInt32()
        {
            // Maps true to 1 and false to 0; AsComplex relies on this mapping.
            return value ? 1 : 0;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override void SetValue(object value)
        {
            // Accepts numbers, where any non-zero value is true, as well as the strings "True" and
            // "False".
            this.value = Convert.ToBoolean(value);
        }

        public override ComplexValue AsComplex()
        {
            return new Int32Value(AsInt32());
        }
    }

    private sealed partial class CharValue : StackValue
    {
        private char value;

        public override object GetBoxedValue()
        {
            return value;
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToChar(value);
        }

        public override uint AsUInt32()
        {
            // Returns the UTF-16 code unit, so 'A' gives 65.
            return value;
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override byte AsByte()
        {
            // Keeps only the low byte of the code unit, so U+0141 gives 65.
            return (byte)value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public override StackValue Copy()
        {
            return new CharValue(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override ComplexValue AsComplex()
        {
            return new Int32Value(AsInt32());
        }
    }

    private sealed partial class ByteValue : StackValue
    {
        private byte value;

        public override object GetBoxedValue()
        {
            return value;
        }

        public override short AsInt16()
        {
            return value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override byte AsByte()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            // Values above 127 wrap around, so 200 becomes -56.
            return (sbyte)value;
        }

        public override ComplexValue AsComplex()
        {
            // Zero-extends, so 200 stays 200.
            return new Int32Value(AsInt32());
        }

        public override Type GetValueType()
        {
            return typeof(byte);
        }

        public override StackValue Copy()
        {
            return new ByteValue(value);
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToByte(value);
        }

        public override ushort AsUInt16()
        {
            return value;
        }

        public override int AsInt32()
        {
            return value;
        }
    }

    private sealed partial class SByteValue : StackValue
    {
        private sbyte value;

        public override byte AsByte()
        {
            // Reinterprets the bits, so -1 becomes 255.
            return (byte)value;
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToSByte(value);
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            return value;
        }

        public override uint AsUInt32()
        {
            // The value is sign-extended before it is read as unsigned, so -1 becomes 4294967295.
            return (uint)value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override ComplexValue AsComplex()
        {
            // Keeps the sign, so -1 stays -1 in the Int32Value.
            return new Int32Value(AsInt32());
        }

        public override short AsInt16()
        {
            return value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public override StackValue Copy()
        {
            return new SByteValue(value);
        }
    }

    private sealed partial class UInt32Value : StackValue
    {
        private uint value;

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override StackValue Copy()
        {
            return new UInt32Value(value);
        }

        public override ComplexValue AsComplex()
        {
            // Goes through AsInt32, so any value above 2147483647 becomes negative: 4294967295
            // ends up as -1.
            return new Int32Value(AsInt32());
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt32 throws OverflowException for negative input.
            this.value = Convert.ToUInt32(value);
        }

        public override int AsInt32()
        {
            // In the default unchecked context this reinterprets the bits instead of throwing.
            return (int)value;
        }

        public override uint AsUInt32()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override short AsInt16()
        {
            return (short)value;
        }
    }

    private sealed class UInt64Value : StackValue
    {
        private ulong value;

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override ComplexValue AsComplex()
        {
            // Goes through AsInt64, so the maximum ulong value turns into an Int64Value of -1.
            return new Int64Value(AsInt64());
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override ulong AsUInt64()
        {
            return value;
        }

        public override int AsInt32()
        {
            // Keeps the low 32 bits, so 4294967296 becomes 0.
            return (int)value;
        }

        public override uint AsUInt32()
        {
            return (uint)value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override StackValue Copy()
        {
            return new UInt64Value(value);
        }

        public override void SetValue(object value)
        {
            this.value = Convert.ToUInt64(value);
        }

        public override long AsInt64()
        {
            return (long)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public UInt64Value(ulong value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Wraps any object reference, including null and boxed values.
    /// </summary>
    private sealed class ObjectValue : ComplexValue
    {
        private object content;

        public override void SetValue(object value)
        {
            // The incoming value is stored as given, without any conversion.
            content = value;
        }

        public override object GetBoxedValue()
        {
            return content;
        }

        /// <summary>
        /// Checks reference identity on the boxed values. Identical references, including two
        /// nulls, give 4; otherwise a non-null right side gives 2, and a null right side gives 8.
        /// Because identity is used, two separately boxed 5s fall through to 2.
        /// </summary>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            object leftValue = left.GetBoxedValue();
            object rightValue = right.GetBoxedValue();
            int result;
            if (leftValue == rightValue)
            {
                result = 4;
            }
            else if (rightValue != null)
            {
                result = 2;
            }
            else
            {
                result = 8;
            }
            return new Int32Value(result);
        }

        public override bool AsBoolean()
        {
            // Only a null reference is false.
            return content != null;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override StackValue Copy()
        {
            // The copy points at the same object; the object itself is not cloned.
            return new ObjectValue(content);
        }

        public ObjectValue(object content)
        {
            this.content = content;
        }
    }

    private sealed partial class PointerValue : ComplexValue
    {
        /// <summary>
        /// Returned by GetValueType as the reported type.
        /// </summary>
        private Type pointerType;
        /// <summary>
        /// An Int32Value or Int64Value holding the address, which the numeric conversions delegate
        /// to.
        /// </summary>
        private StackValue inner;
        /// <summary>
        /// The System.Reflection.Pointer box as received; GetBoxedValue, AsBoolean and Copy read
        /// it.
        /// </summary>
        private object boxed;

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override void SetValue(object value)
        {
            // Both fields are replaced together, so the address in inner always matches the box
            // returned by GetBoxedValue.
            boxed = value;
            inner = FromPointer(value);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override bool AsBoolean()
        {
            // Tests the box rather than the address, so a null box is false.
            return boxed != null;
        }

        public override StackValue Copy()
        {
            // The copy is built from the box and the type, not from inner.
            return new PointerValue(boxed, pointerType);
        }

        /// <summary>
        /// Pointer.Unbox pulls the raw pointer out of its reflection box, and a null box is treated
        /// as address zero. The address is stored as a 32-bit or 64-bit integer wrapper, chosen by
        /// the width of the current process.
        /// </summary>
        private static unsafe StackValue FromPointer(object value)
        {
            IntPtr address;
            if (value != null)
            {
                void* pointer = Pointer.Unbox(value);
                address = new IntPtr(pointer);
            }
            else
            {
                address = IntPtr.Zero;
            }
            // On a 4-byte process ToInt32 always fits; otherwise the full 64-bit address is kept.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(address.ToInt32());
            }
            return new Int64Value(address.ToInt64());
        }

        public override object GetBoxedValue()
        {
            return boxed;
        }

        public override TypeCode GetTypeCode()
        {
            // The code follows pointer width as well, but it is reported as unsigned while inner
            // holds a signed wrapper.
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        public override IntPtr ToNativeInt()
        {
            // Delegates to the integer wrapper holding the address.
            return inner.ToNativeInt();
        }

        public override Type GetValueType()
        {
            return pointerType;
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }
    }
}
