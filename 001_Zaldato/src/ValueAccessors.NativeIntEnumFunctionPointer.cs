using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ValueAccessors {
    private sealed class NativeIntAccessor : ValueAccessor {
        private ValueBox inner;

        private nuint address;

        public override unsafe void* ToPointer() {
            return (void*)this.address;
        }

        public override TypeCode GetTypeCode() {
            return this.inner.GetTypeCode();
        }

        public override Type GetValueType() {
            return typeof(nuint);
        }

        public override object GetValue() {
            return this.address;
        }

        /// <summary>
        /// The inner box is rebuilt after every assignment, because all numeric conversions read
        /// from it and would otherwise keep returning the old address. A null or non-nuint argument
        /// throws from the cast.
        /// </summary>
        public override void SetValue(object value) {
            this.address = (nuint)value;
            this.inner = CreateAccessor(this.address);
        }

        /// <summary>
        /// Tests the raw address directly rather than going through the inner box, so zero means
        /// false on both widths.
        /// </summary>
        public override bool ToBoolean() {
            return this.address != 0;
        }

        public override short ToInt16() {
            return this.inner.ToInt16();
        }

        public override object ChangeType(Type type, bool flag) {
            return this.inner.ChangeType(type, flag);
        }

        public override sbyte ToSByte() {
            return this.inner.ToSByte();
        }

        public override ushort ToUInt16() {
            return this.inner.ToUInt16();
        }

        public override byte ToByte() {
            return this.inner.ToByte();
        }

        public override long ToInt64() {
            return this.inner.ToInt64();
        }

        public override int ToInt32() {
            return this.inner.ToInt32();
        }

        public override uint ToUInt32() {
            return this.inner.ToUInt32();
        }

        public override IntPtr GetIntPtr() {
            return this.inner.GetIntPtr();
        }

        /// <summary>
        /// The box width follows the process bitness. In a 32-bit process the address is narrowed
        /// through ToUInt32, so 0xFFFFFFFF is stored as Int32 -1 and signed reads see a negative
        /// value.
        /// </summary>
        private static ValueBox CreateAccessor(UIntPtr value) {
            if (IntPtr.Size == 4) {
                return new Int32Value((int)value.ToUInt32());
            }
            return new Int64Value((long)value.ToUInt64());
        }

        public override ValueBox Dereference() {
            return new NativeIntAccessor(this.address);
        }

        public override double ToDouble() {
            return this.inner.ToDouble();
        }

        public override ulong ToUInt64() {
            return this.inner.ToUInt64();
        }

        public override float ToSingle() {
            return this.inner.ToSingle();
        }

        public override UIntPtr ToNUInt() {
            return this.address;
        }

        public NativeIntAccessor(UIntPtr address) {
            this.address = address;
            this.inner = CreateAccessor(this.address);
        }
    }
    private sealed partial class EnumAccessor : ValueAccessor
    {
        private ValueBox inner;

        private Enum value;

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        /// <summary>
        /// A null value is rejected before the cast. A non-Enum object still throws
        /// InvalidCastException from the cast itself.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentException();
            }
            this.value = (Enum)value;
            this.inner = CreateAccessor(this.value);
        }

        /// <summary>
        /// Widens through the unsigned conversions of the inner box, so on a 32-bit process a
        /// negative Int32 enum becomes its two's-complement uint value.
        /// </summary>
        public override UIntPtr ToNUInt()
        {
            if (IntPtr.Size == 4)
            {
                return new UIntPtr(this.ToUInt32());
            }
            return new UIntPtr(this.ToUInt64());
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        /// <summary>
        /// Uses the signed conversions, so on a 64-bit process a negative enum keeps its sign in
        /// the pointer.
        /// </summary>
        public override IntPtr GetIntPtr()
        {
            long value;
            if (IntPtr.Size != 4)
            {
                value = this.ToInt64();
            }
            else
            {
                value = this.ToInt32();
            }
            return new IntPtr(value);
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override object GetValue()
        {
            return this.value;
        }

        public override Type GetValueType()
        {
            return this.value.GetType();
        }

        /// <summary>
        /// Unsigned enum bases up to 32 bits are stored as Int32, so a UInt32 enum of 4000000000
        /// reads back negative through ToInt32. A UInt64 base is reinterpreted as Int64 the same
        /// way. Any other type code throws.
        /// </summary>
        private static ValueBox CreateAccessor(Enum value)
        {
            switch (value.GetTypeCode())
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32(value));
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32(value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64(value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64(value));
                default:
                    throw new InvalidOperationException();
            }
        }

        public override object ChangeType(Type type, bool flag)
        {
            return this.inner.ChangeType(type, flag);
        }

        public override ValueBox Unwrap()
        {
            return this.inner.Unwrap();
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public override int ToInt32()
        {
            return this.inner.ToInt32();
        }

        public override ValueBox Dereference()
        {
            return new EnumAccessor(this.value);
        }

        public override long ToInt64()
        {
            return this.inner.ToInt64();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override TypeCode GetTypeCode()
        {
            return this.inner.GetTypeCode();
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }
    }
    private sealed partial class FunctionPointer : MarshalAccessor {
        private Type valueType;

        private IntPtr pointer;

        /// <summary>
        /// Reports Empty so that callers do not treat this slot as any primitive type code.
        /// </summary>
        public override TypeCode GetTypeCode() {
            return TypeCode.Empty;
        }

        public override int ToInt32() {
            return Marshal.ReadInt32(this.pointer);
        }

        public override uint ToUInt32() {
            return (uint)Marshal.ReadInt32(this.pointer);
        }

        /// <summary>
        /// Reinterprets the four bytes as a float instead of converting numerically. For example,
        /// the bits 0x3F800000 read as 1.0f.
        /// </summary>
        public override float ToSingle() {
            int value = Marshal.ReadInt32(this.pointer);
            byte[] bytes = BitConverter.GetBytes(value);
            return BitConverter.ToSingle(bytes, 0);
        }

        public override long ToInt64() {
            return Marshal.ReadInt64(this.pointer);
        }

        public override byte ToByte() {
            return Marshal.ReadByte(this.pointer);
        }

        /// <summary>
        /// The read width follows the process bitness. The 32-bit read is zero-extended through
        /// uint before widening, unlike GetIntPtr, which sign-extends.
        /// </summary>
        public override UIntPtr ToNUInt() {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(this.pointer);
            }
            else
            {
                value = (uint)Marshal.ReadInt32(this.pointer);
            }
            return new UIntPtr((ulong)value);
        }

        /// <summary>
        /// Only value types can be marshalled back as a copy. Reference-typed slots throw here,
        /// even though SetValue accepts primitives for them.
        /// </summary>
        public override object GetValue() {
            if (!this.valueType.IsValueType)
            {
                throw new InvalidOperationException();
            }
            return Marshal.PtrToStructure(this.pointer, this.valueType);
        }

        public override ushort ToUInt16() {
            return (ushort)Marshal.ReadInt16(this.pointer);
        }

        public override sbyte ToSByte() {
            byte value = Marshal.ReadByte(this.pointer);
            return (sbyte)value;
        }

        public override double ToDouble() {
            byte[] bytes = BitConverter.GetBytes(Marshal.ReadInt64(this.pointer));
            return BitConverter.ToDouble(bytes, 0);
        }

        /// <summary>
        /// For a value-type slot the whole struct is written with fDeleteOld false, so any memory
        /// the old contents pointed to is not freed. Otherwise the write width comes from the
        /// runtime type of the argument, not from the declared type, so passing an Int64 to an
        /// Int32 slot writes eight bytes.
        /// </summary>
        public override void SetValue(object value) {
            if (value == null)
            {
                throw new ArgumentException();
            }
            if (this.valueType.IsValueType)
            {
                Marshal.StructureToPtr(value, this.pointer, false);
                return;
            }
            switch (Type.GetTypeCode(value.GetType()))
            {
                // A char is written as its 16-bit code unit, which matches the ReadInt16 in
                // ToChar.
                case TypeCode.Char:
                    Marshal.WriteInt16(this.pointer, Convert.ToChar(value));
                    return;
                case TypeCode.SByte:
                    Marshal.WriteByte(this.pointer, (byte)Convert.ToSByte(value));
                    return;
                case TypeCode.Byte:
                    Marshal.WriteByte(this.pointer, Convert.ToByte(value));
                    return;
                case TypeCode.Int16:
                    Marshal.WriteInt16(this.pointer, Convert.ToInt16(value));
                    return;
                case TypeCode.UInt16:
                    Marshal.WriteInt16(this.pointer, (short)Convert.ToUInt16(value));
                    return;
                case TypeCode.Int32:
                    Marshal.WriteInt32(this.pointer, Convert.ToInt32(value));
                    return;
                case TypeCode.UInt32:
                    Marshal.WriteInt32(this.pointer, (int)Convert.ToUInt32(value));
                    return;
                case TypeCode.Int64:
                    Marshal.WriteInt64(this.pointer, Convert.ToInt64(value));
                    return;
                case TypeCode.UInt64:
                    Marshal.WriteInt64(this.pointer, (long)Convert.ToUInt64(value));
                    return;
                case TypeCode.Single:
                {
                    float single = Convert.ToSingle(value);
                    Marshal.WriteInt32(this.pointer, BitConverter.ToInt32(BitConverter.GetBytes(single), 0));
                    return;
                }
                case TypeCode.Double:
                {
                    byte[] bytes = BitConverter.GetBytes(Convert.ToDouble(value));
                    Marshal.WriteInt64(this.pointer, BitConverter.ToInt64(bytes, 0));
                    return;
                }
                default:
                    throw new ArgumentException();
            }
        }

        public override char ToChar() {
            return (char)Marshal.ReadInt16(this.pointer);
        }

        public override ulong ToUInt64() {
            return (ulong)Marshal.ReadInt64(this.pointer);
        }

        /// <summary>
        /// Returns a new accessor over the same address and type. Writes through either object are
        /// seen by both.
        /// </summary>
        public override ValueBox Dereference() {
            return new FunctionPointer(this.pointer, this.valueType);
        }

        public override short ToInt16() {
            return Marshal.ReadInt16(this.pointer);
        }

        public override IntPtr GetIntPtr() {
            long value;
            if (IntPtr.Size != 4)
            {
                value = Marshal.ReadInt64(this.pointer);
            }
            else
            {
                value = Marshal.ReadInt32(this.pointer);
            }
            return new IntPtr(value);
        }
    }
    private sealed partial class BasicBlock {
        private int offset;

        private int length;

        private byte flags;

        public int GetOffset() {
            return this.offset;
        }

        public int GetLength() {
            return this.length;
        }

        public byte GetFlags() {
            return this.flags;
        }
    }
    private sealed class Bucket {
        private int rank;

        private List<BasicBlock> entries = new List<BasicBlock>();

        private int key;

        public List<BasicBlock> GetEntries() {
            return this.entries;
        }

        public void AddEntry(byte flags, int offset, int length) {
            this.entries.Add(new BasicBlock(flags, offset, length));
        }

        public int GetRank() {
            return this.rank;
        }

        public int GetKey() {
            return this.key;
        }

        /// <summary>
        /// Orders by key ascending, and among equal keys puts the higher rank first, because the
        /// rank comparison runs from other to this. A null other sorts before every bucket.
        /// </summary>
        public int CompareTo(Bucket other) {
            if (other == null)
            {
                return 1;
            }
            int result = this.key.CompareTo(other.GetKey());
            if (result == 0)
            {
                result = other.GetRank().CompareTo(this.rank);
            }
            return result;
        }
    }
    private sealed partial class FieldAccessor : MarshalAccessor {
        private object target;

        private FieldInfo field;

        public override void SetValue(object value) {
            // The field must hold a CursorBase, and value must be a boxed int. Anything else
            // throws from the casts.
            CursorBase cursor = (CursorBase)this.field.GetValue(this.target);
            cursor.SetCursor((int)value);
        }

        public override ValueBox Dereference() {
            return new FieldAccessor(this.field, this.target);
        }

        public override object GetValue() {
            object value = this.field.GetValue(this.target);
            return ((CursorBase)value).GetCursor();
        }

        /// <summary>
        /// Reports int because reads and writes go through the cursor position, not the field
        /// object.
        /// </summary>
        public override Type GetValueType() {
            return typeof(int);
        }
    }
    private sealed partial class BufferWriter : CursorBase {
        private Stack<int> stack;

        private List<Bucket> buckets;

        public int GetDepth() {
            return this.stack.Count;
        }

        /// <summary>
        /// Always reports zero whatever was pushed, so a FieldAccessor read of this cursor never
        /// reflects the last SetCursor call.
        /// </summary>
        public override int GetCursor() {
            return 0;
        }

        /// <summary>
        /// Pushes the index of every bucket whose key matches, so a key shared by three buckets
        /// adds three entries and Pop returns them from the highest index down. A key with no match
        /// pushes nothing.
        /// </summary>
        public override void SetCursor(int key) {
            for (int index = 0; index < this.buckets.Count; index++) {
                if (this.buckets[index].GetKey() == key) {
                    this.stack.Push(index);
                }
            }
        }

        public BufferWriter() {
            this.buckets = new List<Bucket>();
            this.stack = new Stack<int>();
        }

        /// <summary>
        /// Throws InvalidOperationException when the stack is empty. The index is taken as it was
        /// pushed, so removing or reordering buckets afterwards makes it point at a different
        /// bucket.
        /// </summary>
        public Bucket Pop() {
            return this.buckets[this.stack.Pop()];
        }

        public Bucket Peek() {
            int index = this.stack.Peek();
            return this.buckets[index];
        }
    }
}
