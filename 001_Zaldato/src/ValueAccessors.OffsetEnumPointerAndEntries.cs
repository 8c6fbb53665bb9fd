/*
 * Wraps raw values (pointer-sized integers, enums, memory at an unmanaged address, and an operand
 * reached through a field) behind one conversion interface. The pointer and enum accessors keep
 * the original value for GetValue and for the pointer reads, and pass most numeric conversions to
 * an inner IntValue or LongValue. That inner value is chosen by process bitness or by the enum's
 * underlying type. MarshalPointerAccessor instead reads and writes memory through Marshal, with a
 * byte width set by the requested or supplied type. EntryTable groups flag and value triples under
 * a key and orders tables by key, then by order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ValueAccessors
{
    private sealed partial class OffsetAccessor : AccessorBase
    {
        /// <summary>
        /// The raw handle and the inner numeric accessor must always describe the same value;
        /// SetValue rebuilds both in the same way.
        /// </summary>
        public OffsetAccessor(IntPtr value)
        {
            handle = value;
            inner = CreateAccessor(handle);
        }

        /// <summary>
        /// Picks the inner width from the process: on a 32-bit process an address of 16 becomes
        /// IntValue(16), on a 64-bit one LongValue(16), so a 64-bit address is never truncated.
        /// </summary>
        private static ConvertibleValue CreateAccessor(IntPtr value)
        {
            if (IntPtr.Size == 4)
            {
                return new IntValue(value.ToInt32());
            }
            return new LongValue(value.ToInt64());
        }

        public override Type GetRuntimeType()
        {
            return typeof(IntPtr);
        }

        public override TypeCode GetTypeCode()
        {
            return inner.GetTypeCode();
        }

        public override object ToType(Type conversionType, bool throwOnOverflow)
        {
            return inner.ToType(conversionType, throwOnOverflow);
        }

        /// <summary>
        /// Tested on the raw handle, so any nonzero address is true, independent of how the inner
        /// value converts.
        /// </summary>
        public override bool ToBoolean()
        {
            return handle != IntPtr.Zero;
        }

        public override sbyte ToSByte()
        {
            return inner.ToSByte();
        }

        public override byte ToByte()
        {
            return inner.ToByte();
        }

        public override ushort ToUInt16()
        {
            return inner.ToUInt16();
        }

        public override int ToInt32()
        {
            return inner.ToInt32();
        }

        public override uint ToUInt32()
        {
            return inner.ToUInt32();
        }

        public override long ToInt64()
        {
            return inner.ToInt64();
        }

        public override ulong ToUInt64()
        {
            return inner.ToUInt64();
        }

        public override float ToSingle()
        {
            return inner.ToSingle();
        }

        /// <summary>
        /// Returns the stored handle directly rather than rebuilding it from the inner number.
        /// </summary>
        public override IntPtr ReadIntPtr()
        {
            return handle;
        }

        public override UIntPtr ReadUIntPtr()
        {
            return inner.ReadUIntPtr();
        }

        public override unsafe void* ToPointer()
        {
            return handle.ToPointer();
        }

        public override object GetValue()
        {
            return handle;
        }

        /// <summary>
        /// The unboxing cast throws InvalidCastException unless the value is a boxed IntPtr. The
        /// inner accessor is recreated so that later conversions see the new address.
        /// </summary>
        public override void SetValue(object value)
        {
            handle = (IntPtr)value;
            inner = CreateAccessor(handle);
        }

        /// <summary>
        /// The copy holds the same address, but later SetValue calls on either instance do not
        /// affect the other.
        /// </summary>
        public override ConvertibleValue Copy()
        {
            return new OffsetAccessor(handle);
        }
    }

    private sealed partial class UIntPtrAccessor : AccessorBase
    {
        private ConvertibleValue innerAccessor;
        private UIntPtr rawValue;

        /// <summary>
        /// The casts keep the bits under the default unchecked arithmetic, so on a 32-bit process
        /// 0xFFFFFFFF is stored as IntValue(-1). On 64-bit, values above long.MaxValue likewise
        /// turn negative.
        /// </summary>
        private static ConvertibleValue CreateFromUIntPtr(UIntPtr value)
        {
            if (IntPtr.Size == 4)
            {
                return new IntValue((int)value.ToUInt32());
            }
            return new LongValue((long)value.ToUInt64());
        }

        public override void SetValue(object value)
        {
            // Only a boxed UIntPtr unboxes here; the inner accessor is rebuilt so that it matches
            // the new raw value.
            rawValue = (UIntPtr)value;
            innerAccessor = CreateFromUIntPtr(rawValue);
        }

        public override TypeCode GetTypeCode()
        {
            return innerAccessor.GetTypeCode();
        }

        public override object ToType(Type conversionType, bool throwOnOverflow)
        {
            return innerAccessor.ToType(conversionType, throwOnOverflow);
        }

        /// <summary>
        /// Zero is false and every other address is true, judged on the unsigned raw value.
        /// </summary>
        public override bool ToBoolean()
        {
            return rawValue != UIntPtr.Zero;
        }

        public override sbyte ToSByte()
        {
            return innerAccessor.ToSByte();
        }

        public override byte ToByte()
        {
            return innerAccessor.ToByte();
        }

        public override short ToInt16()
        {
            return innerAccessor.ToInt16();
        }

        public override ushort ToUInt16()
        {
            return innerAccessor.ToUInt16();
        }

        public override int ToInt32()
        {
            return innerAccessor.ToInt32();
        }

        public override uint ToUInt32()
        {
            return innerAccessor.ToUInt32();
        }

        public override long ToInt64()
        {
            return innerAccessor.ToInt64();
        }

        public override ulong ToUInt64()
        {
            return innerAccessor.ToUInt64();
        }

        public override float ToSingle()
        {
            return innerAccessor.ToSingle();
        }

        public override double ToDouble()
        {
            return innerAccessor.ToDouble();
        }

        /// <summary>
        /// Goes through the signed inner value, so the result carries the bit reinterpretation made
        /// in CreateFromUIntPtr.
        /// </summary>
        public override IntPtr ReadIntPtr()
        {
            return innerAccessor.ReadIntPtr();
        }

        /// <summary>
        /// Returns the unsigned raw value unchanged, with no round trip through the signed inner
        /// value.
        /// </summary>
        public override UIntPtr ReadUIntPtr()
        {
            return rawValue;
        }

        public override unsafe void* ToPointer()
        {
            return rawValue.ToPointer();
        }

        public override object GetValue()
        {
            return rawValue;
        }

        public override ConvertibleValue Copy()
        {
            return new UIntPtrAccessor(rawValue);
        }
    }

    private sealed partial class EnumAccessor : AccessorBase
    {
        private ConvertibleValue innerAccessor;
        private Enum enumValue;

        /// <summary>
        /// Enum.GetTypeCode reports the underlying integral type. Signed types up to 32 bits widen
        /// to int, unsigned ones up to 32 bits pass through uint, Int64 and UInt64 become long, and
        /// any other code throws InvalidOperationException.
        /// </summary>
        private static ConvertibleValue CreateFromEnum(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new IntValue(Convert.ToInt32(value));
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    // Unsigned values keep their bits: a UInt32-based enum member equal to
                    // 4294967295 is stored as IntValue(-1).
                    return new IntValue((int)Convert.ToUInt32(value));
                case TypeCode.Int64:
                    return new LongValue(Convert.ToInt64(value));
                case TypeCode.UInt64:
                    // A UInt64-based value above long.MaxValue becomes negative in the LongValue,
                    // while GetValue still returns the original enum.
                    return new LongValue((long)Convert.ToUInt64(value));
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Null is rejected with ArgumentException, and a non-enum object fails the cast with
        /// InvalidCastException.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            innerAccessor = CreateFromEnum(enumValue);
        }

        public override ConvertibleValue Copy()
        {
            return new EnumAccessor(enumValue);
        }

        /// <summary>
        /// Unwrapping yields the plain numeric accessor, so the enum type is dropped from the
        /// result.
        /// </summary>
        public override ConvertibleValue Unwrap()
        {
            return innerAccessor.Unwrap();
        }

        /// <summary>
        /// Reports the concrete enum type, while GetTypeCode reports the numeric code of the inner
        /// value.
        /// </summary>
        public override Type GetRuntimeType()
        {
            return enumValue.GetType();
        }

        public override TypeCode GetTypeCode()
        {
            return innerAccessor.GetTypeCode();
        }

        public override object ToType(Type conversionType, bool throwOnOverflow)
        {
            return innerAccessor.ToType(conversionType, throwOnOverflow);
        }

        public override object GetValue()
        {
            return enumValue;
        }

        public override sbyte ToSByte()
        {
            return innerAccessor.ToSByte();
        }

        public override byte ToByte()
        {
            return innerAccessor.ToByte();
        }

        public override short ToInt16()
        {
            return innerAccessor.ToInt16();
        }

        public override ushort ToUInt16()
        {
            return innerAccessor.ToUInt16();
        }

        public override int ToInt32()
        {
            return innerAccessor.ToInt32();
        }

        public override uint ToUInt32()
        {
            return innerAccessor.ToUInt32();
        }

        public override long ToInt64()
        {
            return innerAccessor.ToInt64();
        }

        public override ulong ToUInt64()
        {
            return innerAccessor.ToUInt64();
        }

        public override float ToSingle()
        {
            return innerAccessor.ToSingle();
        }

        public override double ToDouble()
        {
            return innerAccessor.ToDouble();
        }

        /// <summary>
        /// The width follows the process. On 32-bit the int result always fits the IntPtr
        /// constructor, and on 64-bit the full long is used.
        /// </summary>
        public override IntPtr ReadIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = ToInt64();
            }
            else
            {
                value = ToInt32();
            }
            return new IntPtr(value);
        }

        /// <summary>
        /// On 32-bit only the low 32 bits are read as unsigned, so the UIntPtr constructor never
        /// receives a value beyond 32 bits there.
        /// </summary>
        public override UIntPtr ReadUIntPtr()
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
    }

    private sealed partial class MarshalPointerAccessor : MemberAccessor
    {
        /// <summary>
        /// Decides the mode: value types are marshalled as whole structures, and anything else is
        /// read and written as one primitive.
        /// </summary>
        private Type targetType;
        private IntPtr pointer;

        public override Type GetRuntimeType()
        {
            return typeof(Pointer);
        }

        /// <summary>
        /// Empty signals that this accessor has no single primitive type code; callers must use the
        /// typed reads.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }

        /// <summary>
        /// PtrToStructure builds a new boxed struct from the bytes at the address. For targets that
        /// are not value types there is no object to build, so this throws.
        /// </summary>
        public override object GetValue()
        {
            if (targetType.IsValueType)
            {
                return Marshal.PtrToStructure(pointer, targetType);
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// For value-type targets the whole struct is written with fDeleteOld set to false, so
        /// nothing already at the address is freed first. Otherwise the byte width comes from the
        /// runtime type of the value, not from targetType.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            if (targetType.IsValueType)
            {
                Marshal.StructureToPtr(value, pointer, false);
                return;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                // A char is written as its 16-bit code unit, which ToChar reads back with
                // ReadInt16.
                case TypeCode.Char:
                    Marshal.WriteInt16(pointer, Convert.ToChar(value));
                    break;
                case TypeCode.SByte:
                    Marshal.WriteByte(pointer, (byte)Convert.ToSByte(value));
                    break;
                case TypeCode.Byte:
                    Marshal.WriteByte(pointer, Convert.ToByte(value));
                    break;
                case TypeCode.Int16:
                    Marshal.WriteInt16(pointer, Convert.ToInt16(value));
                    break;
                case TypeCode.UInt16:
                    Marshal.WriteInt16(pointer, (short)Convert.ToUInt16(value));
                    break;
                case TypeCode.Int32:
                    Marshal.WriteInt32(pointer, Convert.ToInt32(value));
                    break;
                case TypeCode.UInt32:
                    // Unsigned values are written by bit pattern, so 0xFFFFFFFF is stored as the
                    // same four bytes as int -1.
                    Marshal.WriteInt32(pointer, (int)Convert.ToUInt32(value));
                    break;
                case TypeCode.Int64:
                    Marshal.WriteInt64(pointer, Convert.ToInt64(value));
                    break;
                case TypeCode.UInt64:
                    Marshal.WriteInt64(pointer, (long)Convert.ToUInt64(value));
                    break;
                case TypeCode.Single:
                    // The BitConverter round trip copies the IEEE bits unchanged, so 1.0f is
                    // written as the integer 0x3F800000.
                    Marshal.WriteInt32(pointer, BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0));
                    break;
                case TypeCode.Double:
                    Marshal.WriteInt64(pointer, BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToDouble(value)), 0));
                    break;
                // Types with no fixed primitive width here, such as string, bool or decimal, are
                // rejected.
                default:
                    throw new ArgumentException();
            }
        }

        public override ConvertibleValue Copy()
        {
            return new MarshalPointerAccessor(pointer, targetType);
        }

        /// <summary>
        /// Every typed read reinterprets the bytes at the address with the width of the requested
        /// type; nothing checks what was last written there.
        /// </summary>
        public override char ToChar()
        {
            return (char)Marshal.ReadInt16(pointer);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)Marshal.ReadByte(pointer);
        }

        public override byte ToByte()
        {
            return Marshal.ReadByte(pointer);
        }

        public override short ToInt16()
        {
            return Marshal.ReadInt16(pointer);
        }

        public override ushort ToUInt16()
        {
            return (ushort)Marshal.ReadInt16(pointer);
        }

        public override int ToInt32()
        {
            return Marshal.ReadInt32(pointer);
        }

        public override uint ToUInt32()
        {
            return (uint)Marshal.ReadInt32(pointer);
        }

        public override long ToInt64()
        {
            return Marshal.ReadInt64(pointer);
        }

        public override ulong ToUInt64()
        {
            return (ulong)Marshal.ReadInt64(pointer);
        }

        /// <summary>
        /// Reads four bytes as an int and reinterprets their bits as a float, which mirrors the
        /// Single case in SetValue.
        /// </summary>
        public override float ToSingle()
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(pointer)), 0);
        }

        public override double ToDouble()
        {
            return BitConverter.ToDouble(BitConverter.GetBytes(Marshal.ReadInt64(pointer)), 0);
        }

        /// <summary>
        /// Reads one pointer's width; on 32-bit the int is sign-extended, so stored bytes FF FF FF
        /// FF give IntPtr(-1).
        /// </summary>
        public override IntPtr ReadIntPtr()
        {
            long value;
            if (IntPtr.Size == 4)
            {
                value = Marshal.ReadInt32(pointer);
            }
            else
            {
                value = Marshal.ReadInt64(pointer);
            }
            return new IntPtr(value);
        }

        /// <summary>
        /// On 32-bit the int is cast to uint before it widens, so FF FF FF FF becomes 4294967295
        /// rather than a sign-extended value.
        /// </summary>
        public override UIntPtr ReadUIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(pointer);
            }
            else
            {
                value = (uint)Marshal.ReadInt32(pointer);
            }
            return new UIntPtr((ulong)value);
        }
    }

    /// <summary>
    /// A fixed flag and value triple, assigned only in the constructor and read through getters.
    /// </summary>
    private sealed class EntryRecord
    {
        private int firstValue;
        private int secondValue;
        private byte flag;

        public EntryRecord(byte flag, int firstValue, int secondValue)
        {
            this.flag = flag;
            this.firstValue = firstValue;
            this.secondValue = secondValue;
        }

        public byte GetFlag()
        {
            return flag;
        }

        public int GetFirstValue()
        {
            return firstValue;
        }

        public int GetSecondValue()
        {
            return secondValue;
        }
    }

    private sealed class EntryTable
    {
        private int order;
        private List<EntryRecord> entries;
        private int key;

        public int GetRowKey()
        {
            return key;
        }

        /// <summary>
        /// Returns the live list, so changes made by callers alter this table's entries.
        /// </summary>
        public List<EntryRecord> GetEntries()
        {
            return entries;
        }

        /// <summary>
        /// A null table sorts before any table. Keys sort ascending, and on equal keys the
        /// comparison is reversed, so the higher order comes first. Example: equal keys, this order
        /// 2, other order 5, so 5.CompareTo(2) is 1 and this table sorts after the other.
        /// </summary>
        public int Compare(EntryTable other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = key.CompareTo(other.GetRowKey());
            if (result == 0)
            {
                result = other.GetOrder().CompareTo(order);
            }
            return result;
        }

        public int GetOrder()
        {
            return order;
        }

        /// <summary>
        /// Appends in call order without checking for duplicates.
        /// </summary>
        public void AddEntry(byte flag, int firstValue, int secondValue)
        {
            entries.Add(new EntryRecord(flag, firstValue, secondValue));
        }
    }

    private sealed partial class FieldHolderAccessor : MemberAccessor
    {
        /// <summary>
        /// The object that holds the field; it is passed to FieldInfo.GetValue on every access.
        /// </summary>
        private object boundValue;
        private FieldInfo field;

        /// <summary>
        /// The copy shares the same bound object and field, so both instances read and write the
        /// same holder.
        /// </summary>
        public override ConvertibleValue Copy()
        {
            return new FieldHolderAccessor(field, boundValue);
        }

        /// <summary>
        /// The holder is fetched on each call, so it reflects the field's current contents. The
        /// value must unbox to int, otherwise the cast throws.
        /// </summary>
        public override void SetValue(object value)
        {
            FieldHolder holder = (FieldHolder)field.GetValue(boundValue);
            holder.ApplyOperand((int)value);
        }

        /// <summary>
        /// Returns the holder's operand, not the holder object stored in the field.
        /// </summary>
        public override object GetValue()
        {
            FieldHolder holder = (FieldHolder)field.GetValue(boundValue);
            return holder.GetOperandValue();
        }
    }
}
