/*
 * These nested classes are the interpreter's stack values for places and values the IL can read
 * and write: a pair of values, an object field, an array element, a method handle, native-sized
 * integers, enums and raw memory. Accessors turn a read into a fetch from the place they point at,
 * and SetValue into a store into that place. FieldAccess hands its writes to its target's
 * SetFieldValue, so the target decides how a changed struct gets written back. IntPtrBox,
 * UIntPtrBox and EnumBox keep the real value for boxing and identity. Next to it they keep an
 * Int32Value or Int64Value copy, and their numeric conversions and promotion go through that copy.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ILInterpreter
{
    private sealed partial class PairValue : MemoryAccessor
    {
        public override object GetBoxedValue()
        {
            // Reads come from second alone; first is only ever written, never read, by this class.
            return second.GetBoxedValue();
        }

        public override Type GetValueType()
        {
            return second.GetValueType();
        }

        public override StackValue Copy()
        {
            return new PairValue(second, first);
        }

        public override void SetValue(object value)
        {
            // Order matters: second stores the value first, with whatever conversion it applies,
            // and first then gets second's stored result. For example, if second is an element of
            // a byte[], an Int32 65 reaches first as the byte 65.
            second.SetValue(value);
            first.SetValue(second.GetBoxedValue());
        }

        public override bool AsBoolean()
        {
            // Truthiness is that of the value second holds.
            return second.AsBoolean();
        }
    }

    private sealed partial class FieldAccess : MemoryAccessor
    {
        private StackValue target;
        private FieldInfo field;

        public override object GetBoxedValue()
        {
            object instance;
            // A pointer to a struct cannot be handed to FieldInfo.GetValue, so the struct is
            // copied out of native memory with Marshal.PtrToStructure and the field is read from
            // that boxed copy.
            if (target.GetValueType().IsPointer && field.DeclaringType.IsValueType)
            {
                instance = Marshal.PtrToStructure(target.ToIntPtr(), field.DeclaringType);
            }
            else
            {
                instance = target.GetBoxedValue();
            }
            return field.GetValue(instance);
        }

        public override StackValue Copy()
        {
            return new FieldAccess(field, target);
        }

        public override void SetValue(object value)
        {
            // The target does the write, so a struct held in an array element or another accessor
            // can write the changed box back to its own storage.
            target.SetFieldValue(field, value);
        }

        public override Type GetValueType()
        {
            return field.FieldType;
        }
    }

    /// <summary>
    /// Accessor for one element of an array, fixed to the array object and index given at
    /// construction.
    /// </summary>
    private sealed class ArrayElementAccessor : MemoryAccessor
    {
        private int index;
        private Array array;

        public override StackValue Copy()
        {
            return new ArrayElementAccessor(array, index);
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            // Array.GetValue returns a boxed copy for a value-type element, so the field is set on
            // that copy. The copy is then stored back with SetValue, or the change would be lost.
            // Reference-type elements are changed in place.
            object instance = GetBoxedValue();
            field.SetValue(instance, value);
            if (instance is ValueType)
            {
                SetValue(instance);
            }
        }

        public override Type GetValueType()
        {
            return array.GetType().GetElementType();
        }

        public override object GetBoxedValue()
        {
            return array.GetValue(index);
        }

        public override void SetValue(object value)
        {
            // Array.SetValue does not widen or narrow primitives for the caller, so a stack value
            // such as a boxed Int32 must be converted to the exact element type first, for example
            // 65 becomes the char 'A' in a char[]. Convert.ToXxx throws OverflowException when the
            // value does not fit, for example 300 into a byte[]. A uint or ulong element takes the
            // value's bits, since the stack holds uint.MaxValue as -1, and a bool element takes
            // nonzero as true. Element types not listed here, such as double, are stored
            // unconverted.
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
                    // Going through Int64 lets both the stack's -1 and a real uint pass. For
                    // example, -1 becomes 4294967295 under the unchecked cast.
                    value = unchecked((uint)Convert.ToInt64(value));
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    // A value that is already a ulong is kept as is, since Convert.ToInt64 would
                    // overflow for values above long.MaxValue.
                    value = value is ulong ? value : unchecked((ulong)Convert.ToInt64(value));
                    break;
                case TypeCode.Boolean:
                    value = Convert.ToBoolean(value);
                    break;
                case TypeCode.Single:
                    value = Convert.ToSingle(value);
                    break;
            }
            // Array.SetValue still throws when the converted value is not assignable to the
            // element type or the index is outside the array.
            array.SetValue(value, index);
        }

        public ArrayElementAccessor(Array array, int index)
        {
            this.array = array;
            this.index = index;
        }
    }

    /// <summary>
    /// Stack value holding a method, as pushed for a function pointer. It counts as true when a
    /// method is set.
    /// </summary>
    private sealed class MethodReference : ComplexValue
    {
        private MethodBase method;

        public override IntPtr ToIntPtr()
        {
            // The pointer is the runtime's native entry point for the method, taken from its
            // RuntimeMethodHandle.
            return method.MethodHandle.GetFunctionPointer();
        }

        public override bool AsBoolean()
        {
            return method != null;
        }

        public override void SetValue(object value)
        {
            method = (MethodBase)value;
        }

        public override Type GetValueType()
        {
            return typeof(MethodBase);
        }

        public override object GetBoxedValue()
        {
            return method;
        }

        public override StackValue Copy()
        {
            return new MethodReference(method);
        }

        public MethodReference(MethodBase method)
        {
            this.method = method;
        }
    }

    private sealed partial class IntPtrBox : ComplexValue
    {
        private StackValue inner;
        private IntPtr handle;

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        private static StackValue FromIntPtr(IntPtr value)
        {
            // The width follows the running process. For example, an IntPtr of 16 becomes
            // Int32Value 16 in a 32-bit process and Int64Value 16 in a 64-bit one.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(value.ToInt32());
            }
            return new Int64Value(value.ToInt64());
        }

        public override Type GetValueType()
        {
            return typeof(IntPtr);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override object ConvertTo(Type type, bool checkOverflow)
        {
            return inner.ConvertTo(type, checkOverflow);
        }

        public override StackValue Copy()
        {
            return new IntPtrBox(handle);
        }

        public override object GetBoxedValue()
        {
            return handle;
        }

        public override IntPtr ToIntPtr()
        {
            return handle;
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override unsafe void* ToPointer()
        {
            return handle.ToPointer();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override UIntPtr ToUIntPtr()
        {
            return inner.ToUIntPtr();
        }

        /// <summary>
        /// Truth is tested on the handle itself: any nonzero address is true.
        /// </summary>
        public override bool AsBoolean()
        {
            return handle != IntPtr.Zero;
        }

        public override void SetValue(object value)
        {
            // The unboxing cast throws InvalidCastException unless value is a boxed IntPtr.
            handle = (IntPtr)value;
            inner = FromIntPtr(handle);
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }
    }

    private sealed partial class UIntPtrBox : ComplexValue
    {
        /// <summary>
        /// Signed integer copy of handle, rebuilt by FromUIntPtr in SetValue, for the numeric
        /// conversions.
        /// </summary>
        private StackValue inner;
        private UIntPtr handle;

        public override StackValue Copy()
        {
            return new UIntPtrBox(handle);
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        public override object GetBoxedValue()
        {
            return handle;
        }

        public override void SetValue(object value)
        {
            handle = (UIntPtr)value;
            inner = FromUIntPtr(handle);
        }

        public override object ConvertTo(Type type, bool checkOverflow)
        {
            return inner.ConvertTo(type, checkOverflow);
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override unsafe void* ToPointer()
        {
            return handle.ToPointer();
        }

        /// <summary>
        /// The conversion goes through the signed copy, so the bits are reinterpreted rather than
        /// range-checked.
        /// </summary>
        public override IntPtr ToIntPtr()
        {
            return inner.ToIntPtr();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override Type GetValueType()
        {
            return typeof(UIntPtr);
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        private static StackValue FromUIntPtr(UIntPtr value)
        {
            if (IntPtr.Size == 4)
            {
                // The casts reinterpret bits in the default unchecked context, so a 32-bit UIntPtr
                // of 0xFFFFFFFF becomes Int32Value -1.
                return new Int32Value((int)value.ToUInt32());
            }
            return new Int64Value((long)value.ToUInt64());
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override bool AsBoolean()
        {
            return handle != UIntPtr.Zero;
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }

        public override UIntPtr ToUIntPtr()
        {
            return handle;
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }
    }

    private sealed partial class EnumBox : ComplexValue
    {
        /// <summary>
        /// Integer form of enumValue, rebuilt in SetValue, that the numeric conversions and Promote
        /// read. GetValueType still reports the enum type.
        /// </summary>
        private StackValue inner;
        private Enum enumValue;

        public override object GetBoxedValue()
        {
            return enumValue;
        }

        public override void SetValue(object value)
        {
            // A null cannot give an underlying integer, so it is refused here. A value that is not
            // an Enum fails the cast below with InvalidCastException.
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = FromEnum(enumValue);
        }

        private static StackValue FromEnum(Enum value)
        {
            // Enum.GetTypeCode reports the underlying integer type of the enum.
            switch (value.GetTypeCode())
            {
                // Signed types up to 32 bits are sign-extended into an Int32Value. For example, an
                // sbyte-based value of -3 gives -3.
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32(value));
                // Unsigned types up to 32 bits keep their bits in an Int32Value. For example, a
                // uint-based 0xFFFFFFFF gives -1, and a byte-based 200 gives 200.
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32(value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64(value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64(value));
                // Underlying types not listed above, such as char or bool, have no integer form
                // here and throw.
                default:
                    throw new InvalidOperationException();
            }
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        public override StackValue Copy()
        {
            return new EnumBox(enumValue);
        }

        public override IntPtr ToIntPtr()
        {
            long result;
            // Native width decides which integer form is read. A 32-bit process uses the 32-bit
            // value, sign-extended into the long passed to IntPtr.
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

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override UIntPtr ToUIntPtr()
        {
            ulong result;
            // Same width choice as ToIntPtr, read unsigned, so a 32-bit process passes the uint
            // bits without sign extension.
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

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override Type GetValueType()
        {
            return enumValue.GetType();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override object ConvertTo(Type type, bool checkOverflow)
        {
            return inner.ConvertTo(type, checkOverflow);
        }

        public override ulong AsUInt64()
        {
            return inner.AsUInt64();
        }

        /// <summary>
        /// Arithmetic on an enum works on its underlying integer, so promotion gives the inner
        /// Int32Value or Int64Value, not an enum.
        /// </summary>
        public override StackValue Promote()
        {
            return inner.Promote();
        }

        public override int AsInt32()
        {
            return inner.AsInt32();
        }
    }

    private sealed partial class PointerAccessor : MemoryAccessor
    {
        /// <summary>
        /// Type the address points at, kept so Copy builds an accessor of the same type. The reads
        /// shown here pick their width from the method called, not from this type.
        /// </summary>
        private Type elementType;
        private IntPtr address;

        public override short AsInt16()
        {
            // Each read goes straight to unmanaged memory at address through Marshal, so nothing
            // is cached between calls.
            return Marshal.ReadInt16(address);
        }

        public override StackValue Copy()
        {
            return new PointerAccessor(address, elementType);
        }

        public override sbyte AsSByte()
        {
            // Marshal has no signed byte read, so the byte is cast. For example, 0xFF reads as -1.
            return (sbyte)Marshal.ReadByte(address);
        }

        public override uint AsUInt32()
        {
            // The four bytes are read as Int32 and reinterpreted. For example, -1 becomes
            // 4294967295.
            return (uint)Marshal.ReadInt32(address);
        }
    }
}
