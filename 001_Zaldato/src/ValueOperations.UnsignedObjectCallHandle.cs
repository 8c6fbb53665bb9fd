/*
 * Wraps runtime values in accessor objects that convert, clone and compare them. UInt32Value and
 * UInt64Value hold an unsigned number and hand it out through narrowing casts. ObjectValue holds
 * any reference. CallBox holds a boxed unmanaged pointer together with a numeric view of its
 * address, which SetValue rebuilds on each write. CallBox's static helpers read both operands
 * through those numeric views and return either a new CallBox or an Int32Value carrying 16, 64 or
 * 4. HandleBox accepts only null or boxed value types.
 */
using System;
using System.Reflection;

public partial class ValueOperations
{
    private sealed partial class UInt32Value : ConvertibleValue
    {
        public override ConvertibleValue Clone()
        {
            return new UInt32Value(storedValue);
        }

        /// <summary>
        /// In an unchecked context the cast keeps the low 16 bits, so 70000 becomes 4464 rather
        /// than throwing.
        /// </summary>
        public override short ToInt16()
        {
            return (short)storedValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)storedValue;
        }

        /// <summary>
        /// The result is a signed Int32Value built through ToInt32, so 4294967295 becomes -1.
        /// </summary>
        public override AccessorBase ToEmptyValue()
        {
            return new Int32Value(ToInt32());
        }

        public override byte ToByte()
        {
            return (byte)storedValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)storedValue;
        }

        /// <summary>
        /// Reinterprets the bits, so values above int.MaxValue come out negative. For example,
        /// 0x80000000 gives -2147483648.
        /// </summary>
        public override int ToInt32()
        {
            return (int)storedValue;
        }

        public override object GetValue()
        {
            return storedValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToUInt32 returns 0 for null and throws OverflowException for negative or
            // too-large inputs, so storedValue keeps its old value when the conversion fails.
            storedValue = Convert.ToUInt32(value);
        }

        public UInt32Value(uint value)
        {
            storedValue = value;
        }
    }

    private sealed class UInt64Value : ConvertibleValue
    {
        private ulong wideValue;

        /// <summary>
        /// Reinterprets the bits, so ulong.MaxValue reads as -1.
        /// </summary>
        public override long ToInt64()
        {
            return (long)wideValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)wideValue;
        }

        public override object GetValue()
        {
            return wideValue;
        }

        public override uint ToUInt32()
        {
            return (uint)wideValue;
        }

        public override int ToInt32()
        {
            return (int)wideValue;
        }

        public override ConvertibleValue Clone()
        {
            return new UInt64Value(wideValue);
        }

        public override ulong ToUInt64()
        {
            return wideValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)wideValue;
        }

        public override byte ToByte()
        {
            return (byte)wideValue;
        }

        public override void SetValue(object value)
        {
            wideValue = Convert.ToUInt64(value);
        }

        public override short ToInt16()
        {
            return (short)wideValue;
        }

        /// <summary>
        /// Converts through ToInt64, so unsigned values above long.MaxValue become negative signed
        /// values.
        /// </summary>
        public override AccessorBase ToEmptyValue()
        {
            return new Int64Value(ToInt64());
        }

        public UInt64Value(ulong value)
        {
            wideValue = value;
        }
    }

    private sealed partial class ObjectValue : AccessorBase
    {
        private object content;

        /// <summary>
        /// Compares the two GetValue results by reference identity, not by Equals, so two
        /// separately boxed equal numbers are not treated as equal. Both null or the same object
        /// gives 16. A non-null right gives 64, even when left is null. A null right with a
        /// non-null left gives 4.
        /// </summary>
        public static ConvertibleValue CompareValues(ConvertibleValue left, ConvertibleValue right)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            int result;
            if (leftValue == rightValue)
            {
                result = 16;
            }
            else if (rightValue != null)
            {
                result = 64;
            }
            else
            {
                result = 4;
            }
            return new Int32Value(result);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override object GetValue()
        {
            return content;
        }

        /// <summary>
        /// True for any held reference, whatever it holds.
        /// </summary>
        public override bool ToBoolean()
        {
            return content != null;
        }

        public override void SetValue(object value)
        {
            content = value;
        }

        public override ConvertibleValue Clone()
        {
            // The clone shares the same content reference and does not copy it.
            return new ObjectValue(content);
        }
    }

    private sealed partial class CallBox : AccessorBase
    {
        /// <summary>
        /// Holds the pointer type that AddPointers and SubtractPointers pass to Pointer.Box when
        /// they rebox results.
        /// </summary>
        private Type pointerType;
        /// <summary>
        /// Signed numeric view of pointerAddress. SetValue sets it together with pointerAddress,
        /// and every numeric conversion reads it.
        /// </summary>
        private ConvertibleValue pointerNumber;
        private object pointerAddress;

        /// <summary>
        /// Takes whichever operand is a CallBox for the result type, falling back to right when
        /// left is not one. The other operand is read as a plain number. The addition uses raw
        /// numbers with no scaling by pointee size. The width comes from the process pointer size.
        /// With isUnsigned and checkOverflow, 0xFFFFFFF0 + 0x20 on a 4-byte process throws
        /// OverflowException. Without checkOverflow it wraps to 0x10.
        /// </summary>
        public static unsafe ConvertibleValue AddPointers(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            CallBox pointer = left is CallBox ? (CallBox)left : (CallBox)right;
            IntPtr address;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int sum;
                if (isUnsigned)
                {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    // Only the addition sits inside checked. The outer cast to int reinterprets
                    // the bits, so an unsigned sum above int.MaxValue becomes a negative address
                    // value.
                    sum = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            else
            {
                long sum;
                if (isUnsigned)
                {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    sum = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    long leftValue = left.ToInt64();
                    long rightValue = right.ToInt64();
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            // The sum is reboxed with the source pointer's type, so the result keeps that pointer
            // type.
            object boxed = Pointer.Box(address.ToPointer(), pointer.GetSystemType());
            return new CallBox(boxed, pointer.GetSystemType());
        }

        /// <summary>
        /// Same operand selection, width choice and reboxing as AddPointers, computing left minus
        /// right, so operand order matters. Unsigned on a 4-byte process, 0x10 - 0x20 throws with
        /// checkOverflow. Without it, the result wraps to 0xFFFFFFF0, which the int cast turns into
        /// -16.
        /// </summary>
        public static unsafe ConvertibleValue SubtractPointers(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
        {
            CallBox pointer = left is CallBox ? (CallBox)left : (CallBox)right;
            IntPtr address;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int difference;
                if (isUnsigned)
                {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
                }
                else
                {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                }
                address = new IntPtr(difference);
            }
            else
            {
                long difference;
                if (isUnsigned)
                {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    difference = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
                }
                else
                {
                    long leftValue = left.ToInt64();
                    long rightValue = right.ToInt64();
                    difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                }
                address = new IntPtr(difference);
            }
            object boxed = Pointer.Box(address.ToPointer(), pointer.GetSystemType());
            return new CallBox(boxed, pointer.GetSystemType());
        }

        /// <summary>
        /// Reports the process pointer width, not anything about pointerType. The arithmetic
        /// helpers branch on this to pick 32-bit or 64-bit math.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        public override ulong ToUInt64()
        {
            return pointerNumber.ToUInt64();
        }

        public override object ConvertTo(Type targetType, bool checkOverflow)
        {
            return pointerNumber.ConvertTo(targetType, checkOverflow);
        }

        public override sbyte ToSByte()
        {
            return pointerNumber.ToSByte();
        }

        public override IntPtr AsIntPtr()
        {
            return pointerNumber.AsIntPtr();
        }

        public override uint ToUInt32()
        {
            return pointerNumber.ToUInt32();
        }

        public override int ToInt32()
        {
            return pointerNumber.ToInt32();
        }

        private static unsafe ConvertibleValue PointerFromObject(object value)
        {
            // A null value yields address zero, so a CallBox holding null still has numeric views
            // that read 0.
            IntPtr address = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
            if (IntPtr.Size == 4)
            {
                // The numeric view is signed, so on a 4-byte process an address above 0x7FFFFFFF
                // reads as negative through ToInt32.
                return new Int32Value(address.ToInt32());
            }
            // On 8-byte processes the full address fits in Int64Value. Addresses above
            // long.MaxValue read as negative through ToInt64.
            return new Int64Value(address.ToInt64());
        }

        /// <summary>
        /// Tests whether an object is held, not whether the address is zero. The numeric views give
        /// the address itself.
        /// </summary>
        public override bool ToBoolean()
        {
            return pointerAddress != null;
        }

        public override object GetValue()
        {
            return pointerAddress;
        }

        public override byte ToByte()
        {
            return pointerNumber.ToByte();
        }

        public override UIntPtr ToUIntPtr()
        {
            return pointerNumber.ToUIntPtr();
        }

        public override ConvertibleValue Clone()
        {
            // Builds the copy from the same boxed pointer object and type.
            return new CallBox(pointerAddress, pointerType);
        }

        public override double ToDouble()
        {
            return pointerNumber.ToDouble();
        }

        public override Type GetSystemType()
        {
            return pointerType;
        }

        public override ushort ToUInt16()
        {
            return pointerNumber.ToUInt16();
        }

        public override unsafe void* ToPointer()
        {
            // Pointer.Unbox throws ArgumentException when pointerAddress is not a boxed pointer.
            return Pointer.Unbox(pointerAddress);
        }

        /// <summary>
        /// Both fields must be written here together. Otherwise the numeric conversions would keep
        /// reporting the previous address.
        /// </summary>
        public override void SetValue(object value)
        {
            pointerAddress = value;
            pointerNumber = PointerFromObject(value);
        }

        public override float ToSingle()
        {
            return pointerNumber.ToSingle();
        }

        public override long ToInt64()
        {
            return pointerNumber.ToInt64();
        }

        public override short ToInt16()
        {
            return pointerNumber.ToInt16();
        }

        /// <summary>
        /// Compares the two addresses and returns a code, not a byte distance. Equal gives 16, left
        /// less than right gives 64, otherwise 4. Signedness changes the outcome. On a 4-byte
        /// process, 0x80000000 compared with 1 gives 64 when signed, because it reads as negative,
        /// and 4 when unsigned.
        /// </summary>
        public static ConvertibleValue PointerDifference(ConvertibleValue left, ConvertibleValue right, bool isUnsigned)
        {
            CallBox pointer = left is CallBox ? (CallBox)left : (CallBox)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 64 : 4);
                }
                else
                {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 64 : 4);
                }
            }
            else
            {
                if (isUnsigned)
                {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 64 : 4);
                }
                else
                {
                    long leftValue = left.ToInt64();
                    long rightValue = right.ToInt64();
                    result = leftValue == rightValue ? 16 : (leftValue <= rightValue ? 64 : 4);
                }
            }
            return new Int32Value(result);
        }
    }

    private sealed partial class HandleBox : AccessorBase
    {
        private object instance;

        public override void SetValue(object value)
        {
            // Only null or value types pass, including enums and other structs. A reference such
            // as a string throws ArgumentException with no message and leaves instance unchanged.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            instance = value;
        }

        public override object GetValue()
        {
            return instance;
        }
    }
}
