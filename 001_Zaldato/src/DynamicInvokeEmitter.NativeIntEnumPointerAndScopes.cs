using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class DynamicInvokeEmitter
{
    private sealed partial class MethodAccessor : ValueBase
    {
        /// <summary>
        /// Returns the native entry point of the method. This fails if method has not been set.
        /// </summary>
        public override nint ToIntPtr()
        {
            return this.method.MethodHandle.GetFunctionPointer();
        }

        public override IValue Clone()
        {
            return new MethodAccessor(this.method);
        }

        /// <summary>
        /// Throws InvalidCastException unless the value is a MethodBase.
        /// </summary>
        public override void SetObject(object value)
        {
            this.method = (System.Reflection.MethodBase)value;
        }

        public MethodAccessor(System.Reflection.MethodBase method)
        {
            this.method = method;
        }
    }

    private sealed partial class IntPtrWrapper : ValueBase
    {
        private IValue inner;
        private nint address;

        private static IValue FromIntPtr(System.IntPtr value)
        {
            // Picks a 32-bit or 64-bit holder to match the process pointer size, so conversions go
            // through a value of the pointer's width.
            if (System.IntPtr.Size == 4)
            {
                return new CompareResult(value.ToInt32());
            }
            else
            {
                long wide = value.ToInt64();
                return new Int64Value(wide);
            }
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override object ConvertTo(System.Type type, bool exact)
        {
            return this.inner.ConvertTo(type, exact);
        }

        /// <summary>
        /// address and inner must be set together; every numeric conversion reads inner, while
        /// GetObject, ToIntPtr and ToPointer read address.
        /// </summary>
        public override void SetObject(object value)
        {
            // Throws InvalidCastException unless the value is a boxed IntPtr.
            this.address = (System.IntPtr)value;
            this.inner = FromIntPtr(this.address);
        }

        public override object GetObject()
        {
            return this.address;
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override bool ToBoolean()
        {
            // True for any non-zero address, including ones that are negative as signed values.
            return this.address != System.IntPtr.Zero;
        }

        public override unsafe void* ToPointer()
        {
            return ((System.IntPtr)this.address).ToPointer();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override nuint ToUIntPtr()
        {
            return this.inner.ToUIntPtr();
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override nint ToIntPtr()
        {
            return this.address;
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        /// <summary>
        /// The clone rebuilds from the stored address, so later SetObject calls on either copy do
        /// not affect the other.
        /// </summary>
        public override IValue Clone()
        {
            return new IntPtrWrapper(this.address);
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }
    }

    private sealed class UIntPtrWrapper : ValueBase
    {
        private IValue inner;
        private nuint address;

        public override nuint ToUIntPtr()
        {
            return this.address;
        }

        public override System.Type ResolveType()
        {
            return typeof(nuint);
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override object GetObject()
        {
            return this.address;
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        private static IValue FromUIntPtr(System.UIntPtr value)
        {
            if (System.IntPtr.Size == 4)
            {
                // On 32-bit the address is reinterpreted as int, so addresses above int.MaxValue
                // become negative; for example 0x80000000 becomes int.MinValue.
                return new CompareResult((int)value.ToUInt32());
            }
            else
            {
                // On 64-bit, addresses above long.MaxValue become negative longs when
                // reinterpreted.
                return new Int64Value((long)value.ToUInt64());
            }
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override unsafe void* ToPointer()
        {
            return ((System.UIntPtr)this.address).ToPointer();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override object ConvertTo(System.Type type, bool exact)
        {
            return this.inner.ConvertTo(type, exact);
        }

        public override bool ToBoolean()
        {
            // Null test: only a zero address gives false.
            return this.address != System.UIntPtr.Zero;
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override IValue Clone()
        {
            return new UIntPtrWrapper(this.address);
        }

        public override nint ToIntPtr()
        {
            // Goes through the signed holder, so the result carries the same reinterpreted sign as
            // the other conversions.
            return this.inner.ToIntPtr();
        }

        public override void SetObject(object value)
        {
            // Throws InvalidCastException unless the value is a boxed UIntPtr.
            this.address = (System.UIntPtr)value;
            this.inner = FromUIntPtr(this.address);
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public UIntPtrWrapper(System.UIntPtr value)
        {
            this.address = value;
            this.inner = FromUIntPtr(this.address);
        }
    }

    private sealed partial class EnumWrapper : ValueBase
    {
        private IValue inner;
        private System.Enum enumValue;

        /// <summary>
        /// The clone rebuilds its numeric holder from the same enum value, so it does not share
        /// state with this instance.
        /// </summary>
        public override IValue Clone()
        {
            return new EnumWrapper(this.enumValue);
        }

        /// <summary>
        /// Widens to pointer size through the signed 32-bit or 64-bit conversion, so negative enum
        /// values give negative pointers.
        /// </summary>
        public override nint ToIntPtr()
        {
            long wide;
            if (System.IntPtr.Size == 8)
            {
                wide = this.ToInt64();
            }
            else
            {
                int narrow = this.ToInt32();
                wide = (long)narrow;
            }
            return new System.IntPtr(wide);
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override object ConvertTo(System.Type type, bool exact)
        {
            return this.inner.ConvertTo(type, exact);
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override object GetObject()
        {
            return this.enumValue;
        }

        public override IValue Unwrap()
        {
            return this.inner.Unwrap();
        }

        /// <summary>
        /// Chooses a 32-bit or 64-bit holder from the enum's underlying type code; the conversions
        /// below read the numeric value of that type.
        /// </summary>
        private static IValue FromEnum(System.Enum value)
        {
            switch (value.GetTypeCode())
            {
                case System.TypeCode.SByte:
                case System.TypeCode.Int16:
                case System.TypeCode.Int32:
                    // SByte, Int16 and Int32 enums widen to int with sign kept, so an sbyte enum
                    // of -1 stays -1.
                    return new CompareResult(System.Convert.ToInt32(value));
                case System.TypeCode.Byte:
                case System.TypeCode.UInt16:
                case System.TypeCode.UInt32:
                    // Unsigned enums up to 32 bits are reinterpreted as int, so a UInt32 enum of
                    // 0xFFFFFFFF is stored as -1 and only the bit pattern is kept.
                    int unsignedValue = (int)System.Convert.ToUInt32(value);
                    return new CompareResult(unsignedValue);
                case System.TypeCode.Int64:
                    long longValue = System.Convert.ToInt64(value);
                    return new Int64Value(longValue);
                case System.TypeCode.UInt64:
                    ulong unsignedLongValue = System.Convert.ToUInt64(value);
                    // A UInt64 enum above long.MaxValue wraps to a negative long; for example
                    // 0x8000000000000000 becomes long.MinValue.
                    return new Int64Value((long)unsignedLongValue);
                default:
                    // Char, Boolean and any other underlying type code are rejected here, so
                    // SetObject also fails for them.
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// A null value is rejected before the cast. A non-enum value throws InvalidCastException
        /// on the cast.
        /// </summary>
        public override void SetObject(object value)
        {
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            // enumValue keeps the original typed enum for GetObject and ResolveType, and inner
            // holds its numeric form for the conversions.
            this.enumValue = (System.Enum)value;
            this.inner = FromEnum(this.enumValue);
        }

        public override System.Type ResolveType()
        {
            return this.enumValue.GetType();
        }

        public override System.TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        /// <summary>
        /// On 32-bit the value goes through ToUInt32, and on 64-bit through ToUInt64.
        /// </summary>
        public override nuint ToUIntPtr()
        {
            ulong wide;
            if (System.UIntPtr.Size == 4)
            {
                wide = (ulong)this.ToUInt32();
            }
            else
            {
                wide = this.ToUInt64();
            }
            return new System.UIntPtr(wide);
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }
    }

    private sealed partial class PointerAccessor : BaseAccessor
    {
        private System.Type valueType;
        private nint pointer;

        public override sbyte ToSByte()
        {
            return (sbyte)System.Runtime.InteropServices.Marshal.ReadByte(this.pointer);
        }

        /// <summary>
        /// Reads one pointer-sized value, 8 bytes in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        public override nint ToIntPtr()
        {
            long wide;
            if (System.IntPtr.Size == 8)
            {
                wide = System.Runtime.InteropServices.Marshal.ReadInt64(this.pointer);
            }
            else
            {
                int narrow = System.Runtime.InteropServices.Marshal.ReadInt32(this.pointer);
                // The 32-bit read is sign-extended into the long before building the IntPtr.
                wide = narrow;
            }
            return new System.IntPtr(wide);
        }

        public override char ToChar()
        {
            short raw = System.Runtime.InteropServices.Marshal.ReadInt16(this.pointer);
            return (char)raw;
        }

        public override nuint ToUIntPtr()
        {
            long wide;
            if (System.IntPtr.Size == 8)
            {
                wide = System.Runtime.InteropServices.Marshal.ReadInt64(this.pointer);
            }
            else
            {
                int narrow = System.Runtime.InteropServices.Marshal.ReadInt32(this.pointer);
                // Casting through uint zero-extends the 32-bit read, so 0xFFFFFFFF gives a UIntPtr
                // of 4294967295 rather than a sign-extended 64-bit value.
                wide = (uint)narrow;
            }
            return new System.UIntPtr((ulong)wide);
        }

        public override byte ToByte()
        {
            return System.Runtime.InteropServices.Marshal.ReadByte(this.pointer);
        }

        public override float ToSingle()
        {
            // The four raw bytes are reinterpreted as a float rather than converted numerically,
            // so the stored bit pattern is returned unchanged.
            return System.BitConverter.ToSingle(System.BitConverter.GetBytes(System.Runtime.InteropServices.Marshal.ReadInt32(this.pointer)), 0);
        }

        public override ushort ToUInt16()
        {
            short raw = System.Runtime.InteropServices.Marshal.ReadInt16(this.pointer);
            return (ushort)raw;
        }

        public override short ToInt16()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt16(this.pointer);
        }

        public override long ToInt64()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt64(this.pointer);
        }

        public override ulong ToUInt64()
        {
            return (ulong)System.Runtime.InteropServices.Marshal.ReadInt64(this.pointer);
        }

        public override System.Type ResolveType()
        {
            return typeof(System.Reflection.Pointer);
        }

        /// <summary>
        /// Only value types can be copied out of memory with PtrToStructure; any other valueType
        /// makes this throw.
        /// </summary>
        public override object GetObject()
        {
            if (this.valueType.IsValueType)
            {
                return System.Runtime.InteropServices.Marshal.PtrToStructure(this.pointer, this.valueType);
            }
            throw new System.InvalidOperationException();
        }

        public override void SetObject(object value)
        {
            if (value == null)
            {
                throw new System.ArgumentException();
            }
            // For a value type the whole structure is copied to memory. Passing false skips
            // freeing any old contents at the target.
            if (this.valueType.IsValueType)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(value, this.pointer, false);
                return;
            }
            // For a non-value valueType the write width comes from the runtime type of the value,
            // not from valueType: 1 byte for SByte and Byte, 2 for Char, Int16 and UInt16, 4 for
            // Int32, UInt32 and Single, 8 for Int64, UInt64 and Double.
            System.Type type = value.GetType();
            System.TypeCode typeCode = System.Type.GetTypeCode(type);
            switch (typeCode)
            {
                case System.TypeCode.Char:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.pointer, System.Convert.ToChar(value));
                    return;
                case System.TypeCode.SByte:
                    // The signed byte is reinterpreted as unsigned, so -1 is written as 0xFF.
                    System.Runtime.InteropServices.Marshal.WriteByte(this.pointer, (byte)System.Convert.ToSByte(value));
                    return;
                case System.TypeCode.Byte:
                    System.Runtime.InteropServices.Marshal.WriteByte(this.pointer, System.Convert.ToByte(value));
                    return;
                case System.TypeCode.Int16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.pointer, System.Convert.ToInt16(value));
                    return;
                case System.TypeCode.UInt16:
                    System.Runtime.InteropServices.Marshal.WriteInt16(this.pointer, (short)System.Convert.ToUInt16(value));
                    return;
                case System.TypeCode.Int32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.pointer, System.Convert.ToInt32(value));
                    return;
                case System.TypeCode.UInt32:
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.pointer, (int)System.Convert.ToUInt32(value));
                    return;
                case System.TypeCode.Int64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.pointer, System.Convert.ToInt64(value));
                    return;
                case System.TypeCode.UInt64:
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.pointer, (long)System.Convert.ToUInt64(value));
                    return;
                case System.TypeCode.Single:
                    // Writes the float's bit pattern as an Int32, so the four bytes in memory
                    // match the float's own layout.
                    System.Runtime.InteropServices.Marshal.WriteInt32(this.pointer, System.BitConverter.ToInt32(System.BitConverter.GetBytes(System.Convert.ToSingle(value)), 0));
                    return;
                case System.TypeCode.Double:
                    // Writes the double's bit pattern as an Int64, eight bytes.
                    System.Runtime.InteropServices.Marshal.WriteInt64(this.pointer, System.BitConverter.ToInt64(System.BitConverter.GetBytes(System.Convert.ToDouble(value)), 0));
                    return;
            }
            // Boolean, Decimal, String and other type codes are not written and throw.
            throw new System.ArgumentException();
        }

        public override uint ToUInt32()
        {
            return (uint)System.Runtime.InteropServices.Marshal.ReadInt32(this.pointer);
        }

        public override double ToDouble()
        {
            long raw = System.Runtime.InteropServices.Marshal.ReadInt64(this.pointer);
            // The eight raw bytes are reinterpreted as a double, keeping the exact bit pattern.
            return System.BitConverter.ToDouble(System.BitConverter.GetBytes(raw), 0);
        }

        public override int ToInt32()
        {
            return System.Runtime.InteropServices.Marshal.ReadInt32(this.pointer);
        }

        public override IValue Clone()
        {
            return new PointerAccessor(this.pointer, this.valueType);
        }

        public override System.TypeCode GetTypeCode()
        {
            // Always Empty, because the memory behind the pointer carries no type code of its own.
            return System.TypeCode.Empty;
        }
    }

    /// <summary>
    /// Holds a tag byte and two ints as given to HandlerBlock.Add; they are returned unchanged.
    /// </summary>
    private sealed class ExceptionScope
    {
        private int first;
        private int second;
        private byte tag;

        public byte GetTag()
        {
            return this.tag;
        }

        public int GetSecond()
        {
            return this.second;
        }

        public int GetFirst()
        {
            return this.first;
        }

        public ExceptionScope(byte tag, int first, int second)
        {
            this.tag = tag;
            this.first = first;
            this.second = second;
        }
    }

    private sealed class HandlerBlock
    {
        private int count;
        private System.Collections.Generic.List<ExceptionScope> items = new System.Collections.Generic.List<ExceptionScope>();
        private int position;

        public int GetCount()
        {
            return this.count;
        }

        public int GetPosition()
        {
            return this.position;
        }

        public System.Collections.Generic.List<ExceptionScope> GetItems()
        {
            return this.items;
        }

        /// <summary>
        /// Items are kept in insertion order and counted; no sorting or duplicate check happens
        /// here.
        /// </summary>
        public void Add(byte tag, int first, int second)
        {
            this.items.Add(new ExceptionScope(tag, first, second));
            this.count++;
        }

        /// <summary>
        /// Orders blocks by ascending position; when two share a position, the one with the larger
        /// count sorts first, because the counts are compared as other against this. A null other
        /// sorts before this block.
        /// </summary>
        public int CompareWith(HandlerBlock other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = this.position.CompareTo(other.GetPosition());
            if (result == 0)
            {
                int otherCount = other.GetCount();
                result = otherCount.CompareTo(this.count);
            }
            return result;
        }
    }

    private sealed partial class FieldAccessor : BaseAccessor
    {
        private object instance;
        private System.Reflection.FieldInfo field;

        public override object GetObject()
        {
            // The value exposed is the cursor's position held in the field, not the field's object
            // itself.
            return ((Cursor)this.field.GetValue(this.instance)).GetPosition();
        }

        /// <summary>
        /// Moves the cursor stored in the field instead of replacing the field. The value must be a
        /// boxed int.
        /// </summary>
        public override void SetObject(object value)
        {
            ((Cursor)this.field.GetValue(this.instance)).SetPosition((int)value);
        }
    }
}
