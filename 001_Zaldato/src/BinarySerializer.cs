/*
 * Defines nested value holders that give one value or storage location a common surface: raw get
 * and set, numeric conversions, a type code and cloning. Some wrap a plain value and rebuild an
 * inner Int32Value or Int64Value on each write, then forward the numeric conversions to it
 * (pointers, enums). Others stand for a location that is read and written through reflection,
 * array slots or unmanaged memory. A write to a struct's field goes back through the owner's
 * SetFieldValue, so the owner can store the changed copy. BarrierAccessor adds memory fences
 * around another holder, and ChainedAccessor copies each write from one holder into another.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class BinarySerializer
{
    private sealed partial class BarrierAccessor : NumberBase
    {
        public override object GetRawValue()
        {
            object value = wrapped.GetRawValue();
            // A full fence after the read stops later loads and stores from moving ahead of it.
            // The write methods below put the fence before the store instead, so earlier memory
            // operations finish before the new value becomes visible.
            Thread.MemoryBarrier();
            return value;
        }

        /// <summary>
        /// Forwarded without a fence, as GetTypeCode is below.
        /// </summary>
        public override bool IsNullValue()
        {
            return wrapped.IsNullValue();
        }

        public override ushort ToUInt16()
        {
            ushort value = wrapped.ToUInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override float ToSingle()
        {
            float value = wrapped.ToSingle();
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            Thread.MemoryBarrier();
            wrapped.SetFieldValue(field, value);
        }

        public override ulong ToUInt64()
        {
            ulong value = wrapped.ToUInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override int ToInt32()
        {
            int value = wrapped.ToInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override sbyte ToSByte()
        {
            sbyte value = wrapped.ToSByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override byte ToByte()
        {
            byte value = wrapped.ToByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override Expression Clone()
        {
            // Cloning always throws, so any code that clones an expression tree fails when it
            // reaches this wrapper.
            throw new InvalidOperationException();
        }

        public override void SetRawValue(object value)
        {
            Thread.MemoryBarrier();
            wrapped.SetRawValue(value);
        }

        public override long ToInt64()
        {
            long value = wrapped.ToInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override TypeCode GetTypeCode()
        {
            return wrapped.GetTypeCode();
        }

        public override double ToDouble()
        {
            double value = wrapped.ToDouble();
            Thread.MemoryBarrier();
            return value;
        }
    }

    private sealed partial class ChainedAccessor : MemberAccessorBase
    {
        /// <summary>
        /// Reads, ToBoolean and the value type all come from secondary. Primary only receives
        /// copies when a value is written.
        /// </summary>
        private Expression primary;
        private Expression secondary;

        public override Expression Clone()
        {
            return new ChainedAccessor(secondary, primary);
        }

        public override Type GetValueType()
        {
            return secondary.GetValueType();
        }

        public override void SetRawValue(object value)
        {
            // Writes go to secondary first, and the value read back from it is then pushed into
            // primary. Primary therefore gets what secondary actually stored, not the raw
            // argument. For example, if secondary is an ArrayCreationExpression over a byte[], a
            // boxed int 200 reaches primary as a boxed byte 200.
            secondary.SetRawValue(value);
            primary.SetRawValue(secondary.GetRawValue());
        }

        public override bool ToBoolean()
        {
            return secondary.ToBoolean();
        }

        public override object GetRawValue()
        {
            return secondary.GetRawValue();
        }
    }

    private sealed partial class FieldAccess : MemberAccessorBase
    {
        /// <summary>
        /// Owner is the expression that holds the instance whose field this accessor reads and
        /// writes.
        /// </summary>
        private Expression owner;
        private FieldInfo field;

        public override Type GetValueType()
        {
            return field.FieldType;
        }

        public override Expression Clone()
        {
            return new FieldAccess(field, owner);
        }

        public override object GetRawValue()
        {
            object target;
            // When owner holds a pointer and the field belongs to a struct, the struct is first
            // copied out of unmanaged memory with Marshal.PtrToStructure. The field is then read
            // from that copy. Otherwise owner's raw value is used as the instance.
            if (owner.GetValueType().IsPointer && field.DeclaringType.IsValueType)
            {
                target = Marshal.PtrToStructure(owner.ToIntPtr(), field.DeclaringType);
            }
            else
            {
                target = owner.GetRawValue();
            }
            return field.GetValue(target);
        }

        public override void SetRawValue(object value)
        {
            // Writing goes through owner.SetFieldValue rather than FieldInfo.SetValue. This lets
            // an owner that holds a boxed struct store the modified copy back into its own
            // storage, as ArrayCreationExpression does.
            owner.SetFieldValue(field, value);
        }
    }

    private sealed class ArrayCreationExpression : MemberAccessorBase
    {
        /// <summary>
        /// Index and array are fixed at construction. Each instance stands for one element slot.
        /// </summary>
        private int index;
        private Array array;

        public override Type GetValueType()
        {
            // The type comes from the array's runtime type, not the stored element, so an object[]
            // reports Object even when the slot holds an int.
            return array.GetType().GetElementType();
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            // For a value-type element, GetRawValue returns a boxed copy. Field.SetValue changes
            // only that box, so the box must be written back or the change is lost. A
            // reference-type element is changed in place, so no write-back is needed.
            object target = GetRawValue();
            field.SetValue(target, value);
            if (target is ValueType)
            {
                SetRawValue(target);
            }
        }

        public override object GetRawValue()
        {
            return array.GetValue(index);
        }

        public override Expression Clone()
        {
            return new ArrayCreationExpression(array, index);
        }

        public override void SetRawValue(object value)
        {
            // Array.SetValue only widens, so narrowing or sign-changing numeric values are
            // converted to the element type first. For example, a boxed int 200 stored into a
            // byte[] becomes (byte)200, and 300 throws OverflowException. A uint or ulong element
            // takes the value's bits, since the stack holds uint.MaxValue as -1; a bool element
            // takes nonzero as true. Other element types get the value unchanged.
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
                    // Going through Int64 accepts both negative ints and values up to
                    // uint.MaxValue. A long is truncated to its low 32 bits: 5000000000 becomes
                    // 705032704. Values beyond the Int64 range make Convert.ToInt64 throw
                    // OverflowException.
                    value = unchecked((uint)Convert.ToInt64(value));
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    // A boxed ulong passes through unchanged, because Convert.ToInt64 would throw
                    // for values above long.MaxValue.
                    value = value is ulong ? value : unchecked((ulong)Convert.ToInt64(value));
                    break;
                case TypeCode.Boolean:
                    value = Convert.ToBoolean(value);
                    break;
                // Element types with no case here, such as Double, Decimal or any struct or class,
                // get the value unconverted. Array.SetValue's own widening rules then decide
                // whether the store succeeds.
                case TypeCode.Single:
                    value = Convert.ToSingle(value);
                    break;
            }
            array.SetValue(value, index);
        }

        public ArrayCreationExpression(Array array, int index)
        {
            this.array = array;
            this.index = index;
        }
    }

    private sealed partial class MethodBaseAccessor : NumberBase
    {
        private MethodBase method;

        public override Expression Clone()
        {
            return new MethodBaseAccessor(method);
        }

        public override void SetRawValue(object value)
        {
            // The cast accepts null but throws InvalidCastException for any object that is not a
            // MethodBase.
            method = (MethodBase)value;
        }

        public override nint ToIntPtr()
        {
            // Method must be non-null here. The result is the runtime's entry point for the
            // method, taken from its handle.
            RuntimeMethodHandle handle = method.MethodHandle;
            return handle.GetFunctionPointer();
        }

        public override bool ToBoolean()
        {
            return method != null;
        }

        public override Type GetValueType()
        {
            return typeof(MethodBase);
        }

        public override object GetRawValue()
        {
            return method;
        }
    }

    /// <summary>
    /// Pointer holds the stored value, and inner is an integer holder of the process's pointer
    /// width built from it. Both the constructor and SetRawValue rebuild inner whenever pointer
    /// changes. The numeric conversions and GetTypeCode forward to inner, while GetRawValue,
    /// ToIntPtr, ToPointer and ToBoolean use pointer directly.
    /// </summary>
    private sealed class IntPtrAccessor : NumberBase
    {
        private Expression inner;
        private nint pointer;

        public override object GetRawValue()
        {
            return pointer;
        }

        public override nuint ToUIntPtr()
        {
            return inner.ToUIntPtr();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override nint ToIntPtr()
        {
            return pointer;
        }

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override object ConvertTo(Type type, bool flag)
        {
            return inner.ConvertTo(type, flag);
        }

        public override Expression Clone()
        {
            return new IntPtrAccessor(pointer);
        }

        public override bool ToBoolean()
        {
            return pointer != IntPtr.Zero;
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override void SetRawValue(object value)
        {
            // Unboxing requires the boxed value to be exactly nint. A boxed int throws
            // InvalidCastException.
            pointer = (nint)value;
            inner = CreateFromIntPtr(pointer);
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override unsafe void* ToPointer()
        {
            return ((IntPtr)pointer).ToPointer();
        }

        public override Type GetValueType()
        {
            return typeof(nint);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        private static Expression CreateFromIntPtr(IntPtr value)
        {
            // IntPtr.ToInt32 throws OverflowException in a 64-bit process when the value needs
            // more than 32 bits, so the width is chosen from IntPtr.Size.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(value.ToInt32());
            }
            return new Int64Value(value.ToInt64());
        }

        public IntPtrAccessor(nint pointer)
        {
            this.pointer = pointer;
            inner = CreateFromIntPtr(this.pointer);
        }
    }

    private sealed partial class UIntPtrAccessor : NumberBase
    {
        private Expression inner;
        private nuint address;

        public override void SetRawValue(object value)
        {
            // As in IntPtrAccessor, inner is rebuilt here so the forwarded conversions always
            // match address. The unboxing cast requires a boxed nuint.
            address = (nuint)value;
            inner = CreateFromUIntPtr(address);
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override unsafe void* ToPointer()
        {
            return ((UIntPtr)address).ToPointer();
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override object ConvertTo(Type type, bool flag)
        {
            return inner.ConvertTo(type, flag);
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        private static Expression CreateFromUIntPtr(UIntPtr value)
        {
            // The unsigned value is stored in a signed holder, with casts that are unchecked by
            // default. In a 32-bit process, 0xFFFFFFFF becomes Int32Value -1. In a 64-bit process,
            // values above long.MaxValue become negative longs.
            if (IntPtr.Size == 4)
            {
                return new Int32Value((int)value.ToUInt32());
            }
            return new Int64Value((long)value.ToUInt64());
        }

        public override Expression Clone()
        {
            return new UIntPtrAccessor(address);
        }

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override Type GetValueType()
        {
            return typeof(nuint);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override nuint ToUIntPtr()
        {
            return address;
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override nint ToIntPtr()
        {
            // Unlike ToUIntPtr, which returns address itself, this goes through the signed inner
            // holder.
            return inner.ToIntPtr();
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override bool ToBoolean()
        {
            return address != UIntPtr.Zero;
        }

        public override object GetRawValue()
        {
            return address;
        }
    }

    private sealed partial class EnumAccessor : NumberBase
    {
        private Expression inner;
        private Enum enumValue;

        public override short ToInt16()
        {
            return inner.ToInt16();
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        /// <summary>
        /// Enum.GetTypeCode gives the underlying integer type. Unsigned types of 32 bits or fewer
        /// are read as uint and cast to int, so a uint-backed value 4294967295 becomes Int32Value
        /// -1. UInt64 is cast to long in the same way. Any other type code throws.
        /// </summary>
        private static Expression CreateFromEnum(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32((object)value));
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32((object)value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64((object)value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64((object)value));
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The width follows the process pointer size: a 32-bit process uses the int value widened
        /// to long, and a 64-bit process uses the full long.
        /// </summary>
        public override nint ToIntPtr()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                value = ToInt32();
            }
            else
            {
                value = ToInt64();
            }
            return new IntPtr(value);
        }

        public override Type GetValueType()
        {
            // The value type is the enum's own type, while GetTypeCode reports the integer code of
            // inner.
            return enumValue.GetType();
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override void SetRawValue(object value)
        {
            // Null is rejected before the cast. A non-enum value fails the cast with
            // InvalidCastException.
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = CreateFromEnum(enumValue);
        }

        public override object ConvertTo(Type type, bool flag)
        {
            return inner.ConvertTo(type, flag);
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override double ToDouble()
        {
            return inner.ToDouble();
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        public override Expression Clone()
        {
            return new EnumAccessor(enumValue);
        }

        /// <summary>
        /// The result comes from the integer holder, not from this enum wrapper.
        /// </summary>
        public override Expression Normalize()
        {
            return inner.Normalize();
        }

        /// <summary>
        /// Mirrors ToIntPtr: a 32-bit process widens the uint value to ulong.
        /// </summary>
        public override nuint ToUIntPtr()
        {
            ulong value;
            if (IntPtr.Size != 4)
            {
                value = ToUInt64();
            }
            else
            {
                value = ToUInt32();
            }
            return new UIntPtr(value);
        }

        public override object GetRawValue()
        {
            return enumValue;
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }
    }

    private sealed partial class PointerAccessor : MemberAccessorBase
    {
        /// <summary>
        /// Every read goes straight to unmanaged memory at address, with no caching. The address
        /// must point to readable memory covering the width being read.
        /// </summary>
        private Type pointerType;
        private nint address;

        public override byte ToByte()
        {
            return Marshal.ReadByte(address);
        }

        public override int ToInt32()
        {
            return Marshal.ReadInt32(address);
        }

        public override Type GetValueType()
        {
            // Reports System.Reflection.Pointer, not the pointed-to type.
            return typeof(Pointer);
        }

        public override uint ToUInt32()
        {
            // The four bytes are read as a signed int and reinterpreted, so bytes FF FF FF FF read
            // as -1 and return 4294967295.
            return (uint)Marshal.ReadInt32(address);
        }

        public override ulong ToUInt64()
        {
            return (ulong)Marshal.ReadInt64(address);
        }
    }
}
