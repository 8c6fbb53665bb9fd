/*
 * Wrappers let CallDispatcher treat array elements, method references, native integers, enums and
 * raw memory addresses as uniform value nodes, each with its own read, write and conversion rules.
 * The native-integer and enum wrappers keep the original value for GetValue while passing numeric
 * conversions to an inner Int32Value or Int64Value. That inner node is picked by IntPtr.Size or by
 * the enum's underlying type. The constructors and SetValue rebuild it whenever the stored value
 * changes, so the two never drift apart. The Unwrap overrides return a new wrapper of the same
 * kind over the same value or array slot.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class CallDispatcher
{
    private sealed partial class ArrayElementAccessor : ValueAccessor
    {
        public override void SetValue(object value)
        {
            // The element type picks a conversion before Array.SetValue, which would reject a
            // narrowing store such as an int into a byte[]. For example, 65 stored into a char[]
            // becomes 'A'. These Convert calls are checked, so storing 300 into a byte[] throws
            // OverflowException.
            switch (Type.GetTypeCode(array.GetType().GetElementType()))
            {
                case TypeCode.Char:
                    value = Convert.ToChar(value);
                    break;
                case TypeCode.SByte:
                    value = Convert.ToSByte(value);
                    break;
                case TypeCode.Byte:
                    value = Convert.ToByte(value);
                    break;
                case TypeCode.Int16:
                    value = Convert.ToInt16(value);
                    break;
                case TypeCode.UInt16:
                    value = Convert.ToUInt16(value);
                    break;
                case TypeCode.Int32:
                    value = Convert.ToInt32(value);
                    break;
                case TypeCode.UInt32:
                    // Going through Int64 and truncating without overflow checks maps -1 to
                    // 4294967295, and 4294967296 to 0.
                    value = unchecked((uint)Convert.ToInt64(value));
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    // A ulong passes through untouched, because Convert.ToInt64 would throw for
                    // values above long.MaxValue. Any other value is reinterpreted, so -1 becomes
                    // 18446744073709551615.
                    value = value is ulong ? value : unchecked((ulong)Convert.ToInt64(value));
                    break;
                case TypeCode.Boolean:
                    // Any nonzero number becomes true and zero becomes false.
                    value = Convert.ToBoolean(value);
                    break;
                case TypeCode.Single:
                    value = Convert.ToSingle(value);
                    break;
            }
            // A uint or ulong element above takes the value's bits, since the stack holds
            // uint.MaxValue as -1. Element types not listed, including double and reference types,
            // are stored unconverted and must already match the element type.
            array.SetValue(value, index);
        }

        /// <summary>
        /// A struct element arrives as a box, so the field change lands in that box and must be
        /// written back into the slot through SetValue. Without that step the change would be lost.
        /// A reference-type element is changed in place and needs no write-back. A struct's type
        /// code is Object, so SetValue stores it unconverted.
        /// </summary>
        public override void SetFieldValue(FieldInfo field, object value)
        {
            object target = GetValue();
            field.SetValue(target, value);
            if (target is ValueType)
            {
                SetValue(target);
            }
        }

        public override ValueNode Unwrap()
        {
            // The new accessor still points at the same array and index, so later writes reach the
            // slot rather than a snapshot.
            return new ArrayElementAccessor(array, index);
        }

        public override Type AsType()
        {
            // Reports the array's element type, not the type of whatever value is currently
            // stored.
            return array.GetType().GetElementType();
        }
    }

    private sealed partial class MethodBaseValue : AccessorBase
    {
        private MethodBase method;

        public override bool AsBoolean()
        {
            // A method reference counts as true when one is held, much as a pointer tests nonzero.
            return method != null;
        }

        public override ValueNode Unwrap()
        {
            return new MethodBaseValue(method);
        }

        public override nint AsNativeInt()
        {
            // The runtime handle's function pointer is the method's entry address, so this node
            // behaves like a native function pointer in native-int contexts.
            RuntimeMethodHandle methodHandle = method.MethodHandle;
            return methodHandle.GetFunctionPointer();
        }

        public override object GetValue()
        {
            return method;
        }

        public override Type AsType()
        {
            // Always MethodBase, even when the held object is a more derived MethodInfo or
            // ConstructorInfo.
            return typeof(MethodBase);
        }

        public override void SetValue(object value)
        {
            // A non-MethodBase value throws InvalidCastException. Null is accepted and makes
            // AsBoolean false.
            method = (MethodBase)value;
        }
    }

    private sealed class IntPtrValue : AccessorBase
    {
        /// <summary>
        /// Built from pointer at its current width. Every conversion except AsNativeInt, AsPointer,
        /// AsBoolean and GetValue goes through it.
        /// </summary>
        private ValueNode inner;

        private nint pointer;

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override unsafe void* AsPointer()
        {
            return ((IntPtr)pointer).ToPointer();
        }

        public override object ConvertTo(Type type, bool isChecked)
        {
            return inner.ConvertTo(type, isChecked);
        }

        public override TypeCode ToTypeCode()
        {
            return inner.ToTypeCode();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override nuint AsNativeUInt()
        {
            return inner.AsNativeUInt();
        }

        public override nint AsNativeInt()
        {
            // Returns the stored pointer directly rather than going through inner.
            return pointer;
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override void SetValue(object value)
        {
            // An unboxing cast, so value must be a boxed nint. A boxed int or long throws
            // InvalidCastException.
            pointer = (nint)value;
            inner = CreateConverter(pointer);
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override object GetValue()
        {
            return pointer;
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override ValueNode Unwrap()
        {
            return new IntPtrValue(pointer);
        }

        private static ValueNode CreateConverter(IntPtr value)
        {
            // The process pointer width decides the node: 4 bytes gives an Int32Value, otherwise
            // an Int64Value.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(value.ToInt32());
            }
            return new Int64Value(value.ToInt64());
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override bool AsBoolean()
        {
            // Zero is false and any other address is true.
            return (IntPtr)pointer != IntPtr.Zero;
        }

        public IntPtrValue(nint value)
        {
            pointer = value;
            inner = CreateConverter(pointer);
        }
    }

    private sealed class UIntPtrValue : AccessorBase
    {
        private ValueNode inner;

        private nuint unsignedPointer;

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override object GetValue()
        {
            return unsignedPointer;
        }

        public override TypeCode ToTypeCode()
        {
            return inner.ToTypeCode();
        }

        public override nint AsNativeInt()
        {
            // Goes through the signed inner node, so the same bits come back as a signed native
            // int.
            return inner.AsNativeInt();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override nuint AsNativeUInt()
        {
            // Returns the stored unsigned value directly, without going through inner.
            return unsignedPointer;
        }

        public override void SetValue(object value)
        {
            // Must be a boxed nuint, because an unboxing cast does not convert between numeric
            // types.
            unsignedPointer = (nuint)value;
            inner = CreateConverter(unsignedPointer);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override ValueNode Unwrap()
        {
            return new UIntPtrValue(unsignedPointer);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override bool AsBoolean()
        {
            return (UIntPtr)unsignedPointer != UIntPtr.Zero;
        }

        public override object ConvertTo(Type type, bool isChecked)
        {
            return inner.ConvertTo(type, isChecked);
        }

        public override unsafe void* AsPointer()
        {
            return ((UIntPtr)unsignedPointer).ToPointer();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        private static ValueNode CreateConverter(UIntPtr value)
        {
            // The casts keep the bits rather than the magnitude. On 64-bit, 0xFFFFFFFFFFFFFFFF
            // becomes Int64Value(-1). On 32-bit, uint.MaxValue becomes Int32Value(-1).
            if (IntPtr.Size == 4)
            {
                return new Int32Value((int)value.ToUInt32());
            }
            return new Int64Value((long)value.ToUInt64());
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override Type AsType()
        {
            return typeof(nuint);
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public UIntPtrValue(nuint value)
        {
            unsignedPointer = value;
            inner = CreateConverter(unsignedPointer);
        }
    }

    private sealed partial class EnumValue : AccessorBase
    {
        /// <summary>
        /// Numeric node built from the enum's underlying value. All numeric conversions and Box are
        /// passed to it.
        /// </summary>
        private ValueNode inner;

        /// <summary>
        /// Kept so that GetValue and AsType return the enum itself rather than its underlying
        /// integer.
        /// </summary>
        private Enum enumValue;

        /// <summary>
        /// Boxing goes to the numeric node, not to the enum value.
        /// </summary>
        public override ValueNode Box()
        {
            return inner.Box();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        private static ValueNode ConverterFor(Enum value)
        {
            // Enum.GetTypeCode reports the underlying integer type. Signed types of 32 bits or
            // fewer break out to the Convert.ToInt32 at the end.
            switch (value.GetTypeCode())
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    break;
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    // Unsigned types of 32 bits or fewer are read as uint and reinterpreted, so a
                    // uint-based value of 4294967295 becomes Int32Value(-1), while a byte value of
                    // 200 stays 200.
                    return new Int32Value((int)Convert.ToUInt32((object)value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64((object)value));
                case TypeCode.UInt64:
                    // A ulong-based value keeps its bits in a long, so ulong.MaxValue is held as
                    // -1.
                    return new Int64Value((long)Convert.ToUInt64((object)value));
                default:
                    // Any underlying type not listed above, such as Char or Boolean, is refused.
                    throw new InvalidOperationException();
            }
            return new Int32Value(Convert.ToInt32((object)value));
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override nuint AsNativeUInt()
        {
            ulong result;
            // Width follows the process. On 32-bit only the low 32 bits from inner are used, so
            // the UIntPtr constructor never sees a value too large for it.
            if (IntPtr.Size != 4)
            {
                result = AsUInt64();
            }
            else
            {
                result = AsUInt32();
            }
            return new UIntPtr(result);
        }

        public override void SetValue(object value)
        {
            // Null is rejected up front. A non-Enum value then fails the cast with
            // InvalidCastException.
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = ConverterFor(enumValue);
        }

        public override TypeCode ToTypeCode()
        {
            return inner.ToTypeCode();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override object ConvertTo(Type type, bool isChecked)
        {
            return inner.ConvertTo(type, isChecked);
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override nint AsNativeInt()
        {
            long result;
            // As in AsNativeUInt, a 32-bit process reads only AsInt32, which always fits an IntPtr
            // there.
            if (IntPtr.Size != 4)
            {
                result = AsInt64();
            }
            else
            {
                result = AsInt32();
            }
            return new IntPtr(result);
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override object GetValue()
        {
            return enumValue;
        }

        public override ValueNode Unwrap()
        {
            return new EnumValue(enumValue);
        }

        public override Type AsType()
        {
            // The enum's own type, not its underlying integer type.
            return enumValue.GetType();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }
    }

    private sealed partial class PointerAccessor : ValueAccessor
    {
        /// <summary>
        /// When this is a value type, writes marshal the whole structure; otherwise the write width
        /// comes from the value's runtime type.
        /// </summary>
        private Type targetType;

        /// <summary>
        /// Raw memory address that every read and write goes through. No bounds or null checks are
        /// made here.
        /// </summary>
        private nint address;

        public override ulong AsUInt64()
        {
            // Reads 8 bytes and reinterprets them, so stored bytes of -1 come back as
            // ulong.MaxValue.
            return (ulong)Marshal.ReadInt64(address);
        }

        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }

            if (targetType.IsValueType)
            {
                // Passing true makes the marshaller release any substructures held by the old
                // contents before copying the new value over them.
                Marshal.StructureToPtr(value, address, true);
                return;
            }

            // The value's own type, not targetType, sets how many bytes are written. A ushort
            // 65535 is written as the short -1, which is the same two bytes.
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Char:
                    Marshal.WriteInt16(address, Convert.ToChar(value));
                    return;
                case TypeCode.SByte:
                    Marshal.WriteByte(address, (byte)Convert.ToSByte(value));
                    return;
                case TypeCode.Byte:
                    Marshal.WriteByte(address, Convert.ToByte(value));
                    return;
                case TypeCode.Int16:
                    Marshal.WriteInt16(address, Convert.ToInt16(value));
                    return;
                case TypeCode.UInt16:
                    Marshal.WriteInt16(address, (short)Convert.ToUInt16(value));
                    return;
                case TypeCode.Int32:
                    Marshal.WriteInt32(address, Convert.ToInt32(value));
                    return;
                case TypeCode.UInt32:
                    Marshal.WriteInt32(address, (int)Convert.ToUInt32(value));
                    return;
                case TypeCode.Int64:
                    Marshal.WriteInt64(address, Convert.ToInt64(value));
                    return;
                case TypeCode.UInt64:
                    Marshal.WriteInt64(address, (long)Convert.ToUInt64(value));
                    return;
                case TypeCode.Single:
                    // Writes the float's bit pattern, not its numeric value: 1.0f is written as
                    // 0x3F800000. GetBytes and ToInt32 use the same byte order, so the bits
                    // survive unchanged.
                    Marshal.WriteInt32(address, BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0));
                    return;
                case TypeCode.Double:
                    Marshal.WriteInt64(address, BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToDouble(value)), 0));
                    return;
            }
            // Any other runtime type, such as bool, decimal or string, cannot be written as raw
            // bytes and is rejected.
            throw new ArgumentException();
        }

        public override Type AsType()
        {
            // Always the reflection Pointer type, whatever targetType holds.
            return typeof(Pointer);
        }

        public override double AsDouble()
        {
            // Reads 8 bytes and reinterprets their bits as a double, mirroring how SetValue writes
            // a double.
            long value = Marshal.ReadInt64(address);
            byte[] bytes = BitConverter.GetBytes(value);
            return BitConverter.ToDouble(bytes, 0);
        }

        public override nuint AsNativeUInt()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(address);
            }
            else
            {
                // On 32-bit the 4 bytes are zero-extended through uint, so 0xFFFFFFFF reads as
                // 4294967295, not -1.
                value = (uint)Marshal.ReadInt32(address);
            }
            return new UIntPtr((ulong)value);
        }

        public override short AsInt16()
        {
            return Marshal.ReadInt16(address);
        }

        public override int AsInt32()
        {
            return Marshal.ReadInt32(address);
        }

        public override nint AsNativeInt()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(address);
            }
            else
            {
                // Here the 4 bytes are sign-extended instead, so 0xFFFFFFFF reads as -1.
                value = Marshal.ReadInt32(address);
            }
            return new IntPtr(value);
        }

        public override long AsInt64()
        {
            return Marshal.ReadInt64(address);
        }

        public override uint AsUInt32()
        {
            // Reinterprets the 4 bytes as unsigned, so a stored -1 comes back as 4294967295.
            return (uint)Marshal.ReadInt32(address);
        }
    }
}
