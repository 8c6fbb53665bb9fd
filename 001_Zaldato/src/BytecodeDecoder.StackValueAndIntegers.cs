/*
 * Models the values an interpreter keeps on its evaluation stack, along with integer arithmetic on
 * those values. StackValue supplies fallback conversions that pass GetRawValue through
 * System.Convert, and it throws InvalidOperationException for operations that a subclass must
 * provide. AccessorBase marks a value as numeric. Int32Value and LongValue override the
 * conversions with plain casts and offer static operators that read each operand through its To*
 * method, so an operand may be of either class. Each operator returns a new value and leaves its
 * operands unchanged. ArgumentBuilder pins objects so that their addresses can be handed to native
 * code.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class BytecodeDecoder
{
    private sealed partial class ArgumentBuilder : IDisposable
    {
        public IntPtr Pin(object value)
        {
            // A pinned handle stops the garbage collector from moving the object, so the returned
            // address stays valid until the handle is freed. GCHandle.Alloc throws
            // ArgumentException for objects with non-blittable fields.
            GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            // The handle is kept in the list because dropping it would leave the object pinned
            // with no way to free it.
            pinnedHandles.Add(handle);
            return handle.AddrOfPinnedObject();
        }
    }

    private abstract partial class StackValue
    {
        /// <summary>
        /// Each subclass decides how an incoming object is converted into its own storage.
        /// Int32Value, for example, converts with Convert.ToInt32.
        /// </summary>
        public abstract void Assign(object value);

        public abstract object GetRawValue();

        /// <summary>
        /// Returns an independent value, so changing the copy through Assign does not touch the
        /// original.
        /// </summary>
        public abstract StackValue Copy();

        public virtual TypeCode GetTypeCode()
        {
            throw new InvalidOperationException();
        }

        public virtual object ConvertTo(Type type, bool isChecked)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The fallback To* methods go through Convert. Convert treats a null raw value as zero or
        /// false and throws OverflowException when the value is out of range. For example,
        /// Convert.ToByte(300) throws, whereas Int32Value.ToByte truncates the same number to 44.
        /// </summary>
        public virtual ushort ToUInt16()
        {
            return Convert.ToUInt16(GetRawValue());
        }

        public virtual bool IsReference()
        {
            return false;
        }

        public virtual unsafe void* ToPointer()
        {
            throw new InvalidOperationException();
        }

        public virtual bool ToBoolean()
        {
            return Convert.ToBoolean(GetRawValue());
        }

        public virtual Type GetValueType()
        {
            throw new InvalidOperationException();
        }

        public virtual ulong ToUInt64()
        {
            return Convert.ToUInt64(GetRawValue());
        }

        public virtual AccessorBase AsNumeric()
        {
            throw new InvalidOperationException();
        }

        public virtual long ToInt64()
        {
            return Convert.ToInt64(GetRawValue());
        }

        public virtual uint ToUInt32()
        {
            return Convert.ToUInt32(GetRawValue());
        }

        public virtual double ToDouble()
        {
            return Convert.ToDouble(GetRawValue());
        }

        public virtual sbyte ToSByte()
        {
            return Convert.ToSByte(GetRawValue());
        }

        public virtual float ToSingle()
        {
            return Convert.ToSingle(GetRawValue());
        }

        public virtual byte ToByte()
        {
            return Convert.ToByte(GetRawValue());
        }

        public virtual int ToInt32()
        {
            return Convert.ToInt32(GetRawValue());
        }

        public virtual char ToChar()
        {
            return Convert.ToChar(GetRawValue());
        }

        /// <summary>
        /// The field is set on whatever object GetRawValue returns. For a boxed value type, that
        /// object is the box and not the stored field.
        /// </summary>
        public virtual void SetField(FieldInfo field, object value)
        {
            object target = GetRawValue();
            field.SetValue(target, value);
        }

        public override string ToString()
        {
            object value = GetRawValue();
            // Returns null instead of an empty string, so callers can tell a null raw value apart
            // from an empty one.
            if (value == null)
            {
                return null;
            }
            return Convert.ToString(value);
        }

        public virtual short ToInt16()
        {
            return Convert.ToInt16(GetRawValue());
        }

        /// <summary>
        /// The base version returns the same instance. The integer subclasses override it to return
        /// a new unsigned value with the same bits.
        /// </summary>
        public virtual StackValue Identity()
        {
            return this;
        }

        public virtual UIntPtr ToNUInt()
        {
            object value = GetRawValue();
            // Only a boxed UIntPtr is accepted. Numeric raw values are not converted, and any
            // other raw value throws.
            if (value != null && value.GetType() == typeof(UIntPtr))
            {
                return (UIntPtr)value;
            }
            throw new InvalidOperationException();
        }
    }

    private abstract class AccessorBase : StackValue
    {
        protected AccessorBase()
        {
        }

        /// <summary>
        /// TypeCode.Empty means "numeric, exact type unknown". Concrete classes such as Int32Value
        /// override it with their real code.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        public override AccessorBase AsNumeric()
        {
            return this;
        }
    }

    private sealed partial class Int32Value : AccessorBase
    {
        /// <summary>
        /// These three flag values are the only results that Maximum can produce.
        /// </summary>
        private const int CompareGreater = 1;
        private const int CompareEqual = 32;
        private const int CompareLess = 64;

        private int intValue;

        public override double ToDouble()
        {
            return intValue;
        }

        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public static StackValue BitwiseOr(StackValue left, StackValue right)
        {
            int a = left.ToInt32();
            int b = right.ToInt32();
            return new Int32Value(a | b);
        }

        public override long ToInt64()
        {
            return intValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)intValue;
        }

        /// <summary>
        /// The method returns a comparison flag, never either operand. With left = -1 and right =
        /// 1, the unsigned path compares 4294967295 with 1 and yields CompareGreater (1). The
        /// signed path sees -1 &lt; 1 and yields CompareLess (64).
        /// </summary>
        public static StackValue Maximum(StackValue left, StackValue right, bool isUnsigned)
        {
            int flags;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                flags = a == b ? CompareEqual : (a < b ? CompareLess : CompareGreater);
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                flags = a == b ? CompareEqual : (a < b ? CompareLess : CompareGreater);
            }
            return new Int32Value(flags);
        }

        public override char ToChar()
        {
            return (char)intValue;
        }

        public override ulong ToUInt64()
        {
            // The cast to uint zero-extends, so -1 becomes 4294967295. ToInt64 sign-extends
            // instead and keeps -1.
            return (uint)intValue;
        }

        public override StackValue Copy()
        {
            return new Int32Value(intValue);
        }

        public static StackValue ShiftLeft(StackValue left, StackValue right)
        {
            int value = left.ToInt32();
            // The mask keeps only the low five bits, so a count of 33 shifts by 1 and a count of
            // 32 shifts by 0.
            int shift = right.ToInt32() & 31;
            return new Int32Value(value << shift);
        }

        public override int ToInt32()
        {
            return intValue;
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException on both paths. On the signed path,
        /// int.MinValue / -1 throws OverflowException. On the unsigned path, -1 is read as
        /// 4294967295, so -1 / 2 gives 2147483647 rather than 0.
        /// </summary>
        public static StackValue Divide(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                return new Int32Value((int)(a / b));
            }
            int x = left.ToInt32();
            int y = right.ToInt32();
            return new Int32Value(x / y);
        }

        public static StackValue Subtract(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                // Only the subtraction sits inside checked. With isChecked set, 1u - 2u throws
                // OverflowException. Without it, 1u - 2u wraps to 4294967295, and the cast stores
                // that as -1.
                result = (int)(isChecked ? checked(a - b) : unchecked(a - b));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = isChecked ? checked(a - b) : unchecked(a - b);
            }
            return new Int32Value(result);
        }

        public override UIntPtr ToNUInt()
        {
            // Zero-extends through uint, so -1 becomes a UIntPtr of 4294967295 even on a 64-bit
            // process.
            return new UIntPtr((uint)intValue);
        }

        public override object GetRawValue()
        {
            return intValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }

        /// <summary>
        /// The operation follows the same zero and sign rules as Divide. Signed remainder keeps the
        /// dividend's sign, so -7 % 3 gives -1, while the unsigned path gives 4294967289 % 3 = 0.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                return new Int32Value((int)(a % b));
            }
            int x = left.ToInt32();
            int y = right.ToInt32();
            return new Int32Value(x % y);
        }

        public static StackValue Negate(StackValue value)
        {
            return new Int32Value(-value.ToInt32());
        }

        public static StackValue Xor(StackValue left, StackValue right)
        {
            int a = left.ToInt32();
            int b = right.ToInt32();
            return new Int32Value(a ^ b);
        }

        public override uint ToUInt32()
        {
            return (uint)intValue;
        }

        /// <summary>
        /// Conversion to float rounds above 2^24. For example, 16777217 becomes 16777216.
        /// </summary>
        public override float ToSingle()
        {
            return intValue;
        }

        public override StackValue Identity()
        {
            // The result reinterprets the same 32 bits as unsigned, so -1 becomes 4294967295.
            return new UInt32Value((uint)intValue);
        }

        public override byte ToByte()
        {
            return (byte)intValue;
        }

        public override void Assign(object value)
        {
            // Convert.ToInt32 rounds fractional input to the nearest even integer (2.5 gives 2,
            // 3.5 gives 4). It throws OverflowException when the input is outside the int range.
            intValue = Convert.ToInt32(value);
        }

        public override IntPtr ToNativeInt()
        {
            // Sign-extends on 64-bit processes, so -1 stays -1 as a native integer.
            return new IntPtr(intValue);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                // Unsigned multiplication wraps modulo 2^32 unless isChecked is set. For example,
                // 65536u * 65536u gives 0 unchecked and throws when checked.
                result = (int)(isChecked ? checked(a * b) : unchecked(a * b));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = isChecked ? checked(a * b) : unchecked(a * b);
            }
            return new Int32Value(result);
        }

        public static StackValue And(StackValue left, StackValue right)
        {
            int a = left.ToInt32();
            int b = right.ToInt32();
            return new Int32Value(a & b);
        }

        public static StackValue Add(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.ToUInt32();
                uint b = right.ToUInt32();
                // Unsigned addition overflows only past 4294967295. With isChecked, 4294967295u +
                // 1u throws, while the signed path accepts -1 + 1 and gives 0.
                result = (int)(isChecked ? checked(a + b) : unchecked(a + b));
            }
            else
            {
                int a = left.ToInt32();
                int b = right.ToInt32();
                result = isChecked ? checked(a + b) : unchecked(a + b);
            }
            return new Int32Value(result);
        }

        public static StackValue BitwiseNot(StackValue value)
        {
            return new Int32Value(~value.ToInt32());
        }

        public override short ToInt16()
        {
            return (short)intValue;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint value = left.ToUInt32();
                // The count is masked by 31 as in ShiftLeft. The unsigned branch fills with zeros,
                // so -8 >> 1 gives 2147483644, while the signed branch copies the sign bit and
                // gives -4.
                int shift = right.ToInt32() & 31;
                return new Int32Value((int)(value >> shift));
            }
            int signedValue = left.ToInt32();
            int signedShift = right.ToInt32() & 31;
            return new Int32Value(signedValue >> signedShift);
        }
    }

    private sealed partial class LongValue : AccessorBase
    {
        /// <summary>
        /// This is the only state of the class. Every conversion below reads from it.
        /// </summary>
        private long longValue;

        public static StackValue Negate(StackValue value)
        {
            return new LongValue(-value.ToInt64());
        }

        public static StackValue And(StackValue left, StackValue right)
        {
            long a = left.ToInt64();
            long b = right.ToInt64();
            return new LongValue(a & b);
        }

        /// <summary>
        /// The unsigned path reads both operands through ToUInt64. An Int32Value operand of -1
        /// therefore enters as 4294967295, not 18446744073709551615.
        /// </summary>
        public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // A zero divisor throws DivideByZeroException, and long.MinValue % -1 throws
                // OverflowException on the signed path.
                return new LongValue((long)(a % b));
            }
            long x = left.ToInt64();
            long y = right.ToInt64();
            return new LongValue(x % y);
        }

        public static StackValue Multiply(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // Unsigned products wrap modulo 2^64 unless isChecked is set. For example,
                // 4294967296ul * 4294967296ul gives 0 unchecked and throws when checked.
                result = (long)(isChecked ? checked(a * b) : unchecked(a * b));
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = isChecked ? checked(a * b) : unchecked(a * b);
            }
            return new LongValue(result);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)longValue;
        }

        public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong value = left.ToUInt64();
                // The mask of 63 keeps the count within 0 to 63 for 64-bit operands. The count is
                // read with ToInt32, so it must fit in an int.
                int shift = right.ToInt32() & 63;
                return new LongValue((long)(value >> shift));
            }
            long signedValue = left.ToInt64();
            int signedShift = right.ToInt32() & 63;
            return new LongValue(signedValue >> signedShift);
        }

        public static StackValue Add(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.ToUInt64();
                ulong b = right.ToUInt64();
                // With isChecked, ulong.MaxValue + 1 throws OverflowException. Unchecked, it wraps
                // to 0 before the cast back to long.
                result = (long)(isChecked ? checked(a + b) : unchecked(a + b));
            }
            else
            {
                long a = left.ToInt64();
                long b = right.ToInt64();
                result = isChecked ? checked(a + b) : unchecked(a + b);
            }
            return new LongValue(result);
        }

        public override object GetRawValue()
        {
            return longValue;
        }

        public override ushort ToUInt16()
        {
            // The cast keeps the low 16 bits, so 65537 becomes 1.
            return (ushort)longValue;
        }

        public override StackValue Identity()
        {
            // The result reinterprets the same 64 bits as unsigned, so -1 becomes
            // 18446744073709551615.
            return new UInt64Value((ulong)longValue);
        }

        public override unsafe void* ToPointer()
        {
            return ToIntPtr().ToPointer();
        }
    }
}
