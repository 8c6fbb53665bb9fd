/*
 * Defines nested stack cells for the Accessors evaluator, each holding or wrapping another value.
 * PointerValue adds and compares addresses at the process's native pointer width. HandleValue and
 * ArrayValue hold a boxed struct or an array reference. The NativeAccessor subclasses hold no
 * value of their own: they forward reads and writes to another StackValue or a reflected field.
 * BarrierAccessor wraps an inner cell and places a full memory barrier after each read and before
 * each write. Duplicate differs per class: some deep-copy, some share the same target, and one
 * throws.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class Accessors
{
    private sealed partial class PointerValue : CellBase
    {
	/// <summary>
	/// At least one operand must be a PointerValue, and the result keeps that operand's pointer
	/// type. The sum width follows GetTypeCode, which gives 32 bits in a 32-bit process and 64
	/// otherwise. For example, on 32 bits unsigned 0xFFFFFFF0 + 0x20 wraps to 0x10 unchecked, but
	/// throws OverflowException when isChecked is set.
	/// </summary>
	public static unsafe StackValue Add(StackValue left, StackValue right, bool isChecked, bool isUnsigned)
	{
	    PointerValue pointer = left as PointerValue;
	    if (pointer == null)
	    {
		// If left is not a pointer, right must be one; otherwise this cast throws
		// InvalidCastException.
		pointer = (PointerValue)right;
	    }
	    switch (pointer.GetTypeCode())
	    {
	    case TypeCode.UInt32:
		if (isUnsigned)
		{
		    uint leftValue = left.ToUInt32();
		    uint rightValue = right.ToUInt32();
		    uint sum = isChecked ? checked(leftValue + rightValue) : (leftValue + rightValue);
		    // The cast keeps the 32-bit pattern so the IntPtr constructor accepts it, and sums
		    // above int.MaxValue still map to the same address.
		    int value = (int)sum;
		    return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(value).ToPointer(), pointer.ToType()), pointer.ToType());
		}
		else
		{
		    int leftValue = left.ToInt32();
		    int rightValue = right.ToInt32();
		    int value = isChecked ? checked(leftValue + rightValue) : (leftValue + rightValue);
		    return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(value).ToPointer(), pointer.ToType()), pointer.ToType());
		}
	    default:
		if (isUnsigned)
		{
		    ulong leftValue = left.ToUInt64();
		    ulong rightValue = right.ToUInt64();
		    ulong sum = isChecked ? checked(leftValue + rightValue) : (leftValue + rightValue);
		    // The same bit-preserving cast as the 32-bit branch, so unsigned sums above
		    // long.MaxValue can reach the IntPtr constructor.
		    long value = (long)sum;
		    return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(value).ToPointer(), pointer.ToType()), pointer.ToType());
		}
		long signedLeft = left.ToInt64();
		long signedRight = right.ToInt64();
		long signedSum = (isChecked ? checked(signedLeft + signedRight) : (signedLeft + signedRight));
		return new PointerValue(System.Reflection.Pointer.Box(new IntPtr(signedSum).ToPointer(), pointer.ToType()), pointer.ToType());
	    }
	}
	public static StackValue Compare(StackValue left, StackValue right, bool isUnsigned)
	{
	    // The same operand rule as Add: whichever side is a PointerValue picks the comparison
	    // width.
	    PointerValue pointer = (left as PointerValue) ?? ((PointerValue)right);
	    if (pointer.GetTypeCode() != TypeCode.UInt32)
	    {
		if (isUnsigned)
		{
		    ulong leftValue = left.ToUInt64();
		    ulong rightValue = right.ToUInt64();
		    if (leftValue == rightValue)
		    {
			// Equal operands give 8, greater-than gives 32 and less-than gives 64, in every
			// branch.
			return new Int32Value(8);
		    }
		    // Signedness changes the result: with 0x8000000000000000 against 1, the unsigned
		    // compare gives 32, but the signed compare reads a negative left and gives 64.
		    return new Int32Value((leftValue > rightValue) ? 32 : 64);
		}
		else
		{
		    long leftValue = left.ToInt64();
		    long rightValue = right.ToInt64();
		    if (leftValue == rightValue)
		    {
			return new Int32Value(8);
		    }
		    return new Int32Value((leftValue > rightValue) ? 32 : 64);
		}
	    }
	    else if (isUnsigned)
	    {
		uint leftValue = left.ToUInt32();
		uint rightValue = right.ToUInt32();
		if (leftValue == rightValue)
		{
		    return new Int32Value(8);
		}
		return new Int32Value((leftValue > rightValue) ? 32 : 64);
	    }
	    else
	    {
		int leftValue = left.ToInt32();
		int rightValue = right.ToInt32();
		if (leftValue == rightValue)
		{
		    return new Int32Value(8);
		}
		return new Int32Value((leftValue > rightValue) ? 32 : 64);
	    }
	}
	/// <summary>
	/// Numeric conversions pass straight through to the wrapped inner value.
	/// </summary>
	public override byte ToByte()
	{
	    return this.inner.ToByte();
	}
	public override ushort ToUInt16()
	{
	    return this.inner.ToUInt16();
	}
	public override uint ToUInt32()
	{
	    return this.inner.ToUInt32();
	}
	public override ulong ToUInt64()
	{
	    return this.inner.ToUInt64();
	}
	public override UIntPtr ToNativeUInt()
	{
	    return this.inner.ToNativeUInt();
	}
	public override long ToInt64()
	{
	    return this.inner.ToInt64();
	}
	/// <summary>
	/// A null boxed pointer becomes address zero. The result's width follows IntPtr.Size: a
	/// LongValue on 64-bit processes, an Int32Value on 32-bit ones.
	/// </summary>
	private static unsafe StackValue FromPointer(object boxed)
	{
	    IntPtr value = (boxed != null) ? new IntPtr(System.Reflection.Pointer.Unbox(boxed)) : IntPtr.Zero;
	    if (IntPtr.Size != 4)
	    {
		return new LongValue(value.ToInt64());
	    }
	    return new Int32Value(value.ToInt32());
	}
	public override float ToSingle()
	{
	    return this.inner.ToSingle();
	}
	/// <summary>
	/// The result depends only on the process pointer size, not on the inner value. Add and Compare
	/// branch on this result.
	/// </summary>
	public override System.TypeCode GetTypeCode()
	{
	    if (IntPtr.Size == 4)
	    {
		return TypeCode.UInt32;
	    }
	    return TypeCode.UInt64;
	}
    }
    private sealed partial class HandleValue : CellBase
    {
	/// <summary>
	/// Holds either null or a boxed value type; SetValue enforces this.
	/// </summary>
	private object boxedValue;

	public override object GetValue()
	{
	    return this.boxedValue;
	}
	public override void SetValue(object value)
	{
	    // Null is accepted, but any non-null reference-type object is rejected with
	    // ArgumentException.
	    if (value != null)
	    {
		System.ValueType valueType = value as System.ValueType;
		if (valueType == null)
		{
		    throw new System.ArgumentException();
		}
	    }
	    this.boxedValue = value;
	}
	/// <summary>
	/// Builds a separate boxed instance so changes to the copy do not reach the original. Every
	/// instance field is copied by reflection. Fields of reference type are copied as references,
	/// so the objects they point to are still shared.
	/// </summary>
	public override StackValue Duplicate()
	{
	    if (this.boxedValue != null)
	    {
		System.Type type = this.boxedValue.GetType();
		System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// A boxed value type always has a parameterless constructor, so this call does not need
		// one to be declared.
		object copy = System.Activator.CreateInstance(type);
		for (int i = 0; i < fields.Length; i++)
		{
		    System.Reflection.FieldInfo fieldInfo = fields[i];
		    fieldInfo.SetValue(copy, fieldInfo.GetValue(this.boxedValue));
		}
		return new HandleValue(copy);
	    }
	    object value2 = null;
	    return new HandleValue(value2);
	}
    }
    private sealed partial class ArrayValue : CellBase
    {
	private Array array;

	public override object GetValue()
	{
	    return this.array;
	}
	public override void SetValue(object value)
	{
	    // Null is stored as is; a non-array object throws InvalidCastException.
	    this.array = (Array)value;
	}
	public override bool ToBoolean()
	{
	    return this.array != null;
	}
	/// <summary>
	/// The duplicate shares the same array, so element writes through either cell are seen by both.
	/// </summary>
	public override StackValue Duplicate()
	{
	    return new ArrayValue(this.array);
	}
    }
    /// <summary>
    /// Every accessor built on this base reports IsNull as true unless it overrides it, whatever
    /// its target holds.
    /// </summary>
    private abstract class NativeAccessor : CellBase
    {
	protected NativeAccessor()
	{
	}
	public override bool IsNull()
	{
	    return true;
	}
    }
    private sealed partial class FieldAccessor : NativeAccessor
    {
	/// <summary>
	/// Every operation forwards to this target, and ToBoolean tests only that a target is set, not
	/// its value.
	/// </summary>
	private StackValue target;

	public override void SetField(FieldInfo field, object value)
	{
	    this.target.SetField(field, value);
	}
	public override bool ToBoolean()
	{
	    return this.target != null;
	}
	public override void SetValue(object value)
	{
	    this.target.SetValue(value);
	}
	public override System.Type ToType()
	{
	    return this.target.ToType();
	}
	public override StackValue Duplicate()
	{
	    // The duplicate points at the same target, so writes through either accessor reach the
	    // same storage.
	    return new FieldAccessor(this.target);
	}
	public override object GetValue()
	{
	    return this.target.GetValue();
	}
    }
    /// <summary>
    /// Reads take the inner value first and then issue the barrier, while writes issue the barrier
    /// first; later memory operations therefore cannot move ahead of a read, and earlier ones
    /// cannot move past a write. ToType, GetTypeCode and IsNull read without a barrier.
    /// </summary>
    private sealed class BarrierAccessor : CellBase
    {
	private StackValue inner;

	public override bool IsNull()
	{
	    bool result = this.inner.IsNull();
	    return result;
	}
	public override System.TypeCode GetTypeCode()
	{
	    return this.inner.GetTypeCode();
	}
	public override double ToDouble()
	{
	    double result = this.inner.ToDouble();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override long ToInt64()
	{
	    long result = this.inner.ToInt64();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override object GetValue()
	{
	    object result = this.inner.GetValue();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override short ToInt16()
	{
	    short result = this.inner.ToInt16();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override System.Type ToType()
	{
	    return this.inner.ToType();
	}
	public override byte ToByte()
	{
	    byte result = this.inner.ToByte();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override ulong ToUInt64()
	{
	    ulong result = this.inner.ToUInt64();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override void SetValue(object value)
	{
	    System.Threading.Thread.MemoryBarrier();
	    this.inner.SetValue(value);
	}
	public override float ToSingle()
	{
	    float result = this.inner.ToSingle();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override sbyte ToSByte()
	{
	    sbyte result = this.inner.ToSByte();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	/// <summary>
	/// Returns itself rather than the inner cell, so callers asking for a primitive keep the
	/// barrier wrapper.
	/// </summary>
	public override CellBase AsPrimitive()
	{
	    return this;
	}
	public override void SetField(System.Reflection.FieldInfo field, object value)
	{
	    System.Threading.Thread.MemoryBarrier();
	    this.inner.SetField(field, value);
	}
	public override ushort ToUInt16()
	{
	    ushort result = this.inner.ToUInt16();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override uint ToUInt32()
	{
	    uint result = this.inner.ToUInt32();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override StackValue Duplicate()
	{
	    // Duplicating a barrier-wrapped cell is not supported and always throws.
	    throw new System.InvalidOperationException();
	}
	public override bool ToBoolean()
	{
	    bool result = this.inner.ToBoolean();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
	public override int ToInt32()
	{
	    int result = this.inner.ToInt32();
	    System.Threading.Thread.MemoryBarrier();
	    return result;
	}
    }
    /// <summary>
    /// Reads come only from primary, while each write updates both cells.
    /// </summary>
    private sealed class PairAccessor : NativeAccessor
    {
	private StackValue mirror;

	private StackValue primary;

	public override object GetValue()
	{
	    return this.primary.GetValue();
	}
	public override void SetValue(object value)
	{
	    this.primary.SetValue(value);
	    // The mirror gets what primary holds after its own SetValue, including any conversion
	    // primary applied, so this step must stay after the write to primary.
	    this.mirror.SetValue(this.primary.GetValue());
	}
	public override System.Type ToType()
	{
	    return this.primary.ToType();
	}
	public override bool ToBoolean()
	{
	    return this.primary.ToBoolean();
	}
	public override StackValue Duplicate()
	{
	    // The new pair shares both underlying cells with this one.
	    return new PairAccessor(this.primary, this.mirror);
	}
	public PairAccessor(StackValue primary, StackValue mirror)
	{
	    this.primary = primary;
	    this.mirror = mirror;
	}
    }
    private sealed partial class FieldAccess : NativeAccessor
    {
	private StackValue owner;

	private System.Reflection.FieldInfo field;

	public override object GetValue()
	{
	    object instance;
	    // When the owner is a pointer to a struct, a copy of the struct is marshalled from native
	    // memory at that address, and the field is read from the copy.
	    if (this.owner.ToType().IsPointer && this.field.DeclaringType.IsValueType)
	    {
		IntPtr ptr = this.owner.ToIntPtr();
		instance = System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, this.field.DeclaringType);
	    }
	    else
	    {
		instance = this.owner.GetValue();
	    }
	    return this.field.GetValue(instance);
	}
	public override void SetValue(object value)
	{
	    // Writes do not go through the read path above; the owner's SetField decides how the field
	    // is stored.
	    this.owner.SetField(this.field, value);
	}
	public override System.Type ToType()
	{
	    // Reports the field's declared type, not the runtime type of its current value.
	    return this.field.FieldType;
	}
	public override StackValue Duplicate()
	{
	    return new FieldAccess(this.field, this.owner);
	}
    }
    private sealed partial class ArrayElementSlot : NativeAccessor
    {
	/// <summary>
	/// The element position inside array that this slot refers to.
	/// </summary>
	private int index;

	private Array array;
    }
}
