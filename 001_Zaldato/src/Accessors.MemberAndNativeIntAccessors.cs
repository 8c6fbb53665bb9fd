/*
 * Wraps stack values behind one accessor surface: boxed structs, argument arrays, fields, array
 * elements, methods and native-sized integers. Most accessors hold another StackValue and pass
 * reads and writes through to it, so a write through a field or element accessor reaches the
 * storage it names. Clone copies the box for boxed values, throws for ObjectValue and otherwise
 * shares the same target or data. The native-integer accessors keep the raw handle plus an
 * Int32Value or Int64Value wrapper, chosen by IntPtr.Size and rebuilt on each SetValue, and hand
 * most numeric conversions to that wrapper.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class Accessors {
	private sealed partial class BoxedValueAccessor : AccessorBase {
		public override Type AsType() {
			return typeof(ValueType);
		}

		public override void SetValue(object value) {
			// Null is accepted and clears the box, while any reference-type value throws
			// ArgumentException, so boxedValue is always null or a boxed struct.
			if (value != null && !(value is ValueType)) {
				throw new ArgumentException();
			}
			boxedValue = value;
		}

		public override StackValue Clone() {
			object copy = null;

			if (boxedValue != null) {
				Type type = boxedValue.GetType();
				// Builds a separate box by creating a default instance of the same struct type and
				// copying every instance field, public and non-public, so writes to the clone
				// don't reach the original. The copy is shallow: a reference-type field points to
				// the same object in both boxes.
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance|BindingFlags.NonPublic|BindingFlags.Public);
				copy = Activator.CreateInstance(type);

				foreach (var field in fields) {
					field.SetValue(copy, field.GetValue(boxedValue));
				}
			}
			// An empty box clones to another empty box.
			return new BoxedValueAccessor(copy);
		}

		public override object GetValue() {
			return boxedValue;
		}
	}

	private sealed partial class ArgumentList : AccessorBase {
		private Array array;

		public override StackValue Clone() {
			// The clone shares the same Array instance, so an element written through either
			// accessor is seen by both.
			return new ArgumentList(array);
		}

		public override bool AsBoolean() {
			return array != null;
		}

		public override void SetValue(object value) {
			// Null is stored as is; any other non-Array value throws InvalidCastException from the
			// cast.
			array = (Array) value;
		}

		public override object GetValue() {
			return array;
		}
	}

	/// <summary>
	/// Base for the accessors below that name a location; IsNull reports true for every subclass
	/// here, since none of them overrides it, whatever the location holds.
	/// </summary>
	private abstract class MemberAccessor : AccessorBase {
		protected MemberAccessor() {
		}

		public override bool IsNull() {
			return true;
		}
	}

	private sealed class ForwardingAccessor : MemberAccessor {
		private StackValue inner;

		/// <summary>
		/// Clone keeps the same inner value, so a clone writes to the same place as the original.
		/// </summary>
		public ForwardingAccessor(StackValue inner) {
			this.inner = inner;
		}

		public override Type AsType() {
			return inner.AsType();
		}

		public override bool AsBoolean() {
			// Truth here means an inner value exists, not that the inner value is itself true.
			return inner != null;
		}

		public override void SetValue(object value) {
			inner.SetValue(value);
		}

		public override object GetValue() {
			return inner.GetValue();
		}

		public override void SetFieldValue(FieldInfo info, object value) {
			inner.SetFieldValue(info, value);
		}

		public override StackValue Clone() {
			return new ForwardingAccessor(inner);
		}
	}

	/// <summary>
	/// Passes each call to target with a full memory fence after every read and before every write,
	/// so later memory operations can't move ahead of a read and earlier ones can't move past a
	/// write. IsNull, AsType and GetTypeCode pass through without a fence.
	/// </summary>
	private sealed class ObjectValue : AccessorBase {
		private StackValue target;

		public override byte AsByte() {
			byte result = target.AsByte();
			Thread.MemoryBarrier();
			return result;
		}

		public override void SetFieldValue(FieldInfo info, object value) {
			Thread.MemoryBarrier();
			target.SetFieldValue(info, value);
		}

		public override Type AsType() {
			return target.AsType();
		}

		public override TypeCode GetTypeCode() {
			return target.GetTypeCode();
		}

		public override sbyte AsSByte() {
			sbyte result = target.AsSByte();
			Thread.MemoryBarrier();
			return result;
		}

		public override object GetValue() {
			object result = target.GetValue();
			Thread.MemoryBarrier();
			return result;
		}

		public override short AsInt16() {
			short result = target.AsInt16();
			Thread.MemoryBarrier();
			return result;
		}

		public override ushort AsUInt16() {
			ushort result = target.AsUInt16();
			Thread.MemoryBarrier();
			return result;
		}

		public override bool AsBoolean() {
			bool result = target.AsBoolean();
			Thread.MemoryBarrier();
			return result;
		}

		public override double AsDouble() {
			double result = target.AsDouble();
			Thread.MemoryBarrier();
			return result;
		}

		public override void SetValue(object value) {
			Thread.MemoryBarrier();
			target.SetValue(value);
		}

		public override bool IsNull() {
			return target.IsNull();
		}

		public override uint AsUInt32() {
			uint result = target.AsUInt32();
			Thread.MemoryBarrier();
			return result;
		}

		public override int AsInt32() {
			int result = target.AsInt32();
			Thread.MemoryBarrier();
			return result;
		}

		public override long AsInt64() {
			long result = target.AsInt64();
			Thread.MemoryBarrier();
			return result;
		}

		public override float AsSingle() {
			float result = target.AsSingle();
			Thread.MemoryBarrier();
			return result;
		}

		public override ulong AsUInt64() {
			ulong result = target.AsUInt64();
			Thread.MemoryBarrier();
			return result;
		}

		public override StackValue Clone() {
			// Cloning is refused, so any code that copies stack values can't duplicate this one.
			throw new InvalidOperationException();
		}

		public override AccessorBase AsNullValue() {
			// Hands back itself rather than a separate null value.
			return this;
		}
	}

	private sealed class BinaryValue : MemberAccessor {
		private StackValue secondary;
		private StackValue primary;

		/// <summary>
		/// Reads come only from primary; secondary is only ever written.
		/// </summary>
		public BinaryValue(StackValue primary, StackValue secondary) {
			this.primary = primary;
			this.secondary = secondary;
		}

		public override object GetValue() {
			return primary.GetValue();
		}

		public override bool AsBoolean() {
			return primary.AsBoolean();
		}

		public override Type AsType() {
			return primary.AsType();
		}

		public override StackValue Clone() {
			return new BinaryValue(primary, secondary);
		}

		/// <summary>
		/// The order matters: primary stores first, then whatever primary now reports is copied
		/// into secondary, so secondary gets primary's stored, possibly converted, value rather
		/// than the raw input.
		/// </summary>
		public override void SetValue(object value) {
			primary.SetValue(value);
			secondary.SetValue(primary.GetValue());
		}
	}

	private sealed class FieldAccessor : MemberAccessor {
		private StackValue target;
		private FieldInfo field;

		/// <summary>
		/// Clone shares both the field and the target, so a clone reads and writes the same
		/// location.
		/// </summary>
		public FieldAccessor(FieldInfo field, StackValue target) {
			this.field = field;
			this.target = target;
		}

		public override Type AsType() {
			return field.FieldType;
		}

		public override StackValue Clone() {
			return new FieldAccessor(field, target);
		}

		public override object GetValue() {
			object instance;

			// When the target holds a pointer to a struct, the struct is copied out of unmanaged
			// memory with Marshal.PtrToStructure and the field is read from that copy. Otherwise
			// the target's current value serves as the instance.
			if (target.AsType().IsPointer && field.DeclaringType.IsValueType) {
				IntPtr p = target.AsIntPtr();
				instance = Marshal.PtrToStructure(p, field.DeclaringType);
			}
			else {
				instance = target.GetValue();
			}
			return field.GetValue(instance);
		}

		public override void SetValue(object value) {
			// The target does the store, so it can write a changed struct back to where it lives,
			// as ArrayElementAccessor.SetFieldValue does.
			target.SetFieldValue(field, value);
		}
	}

	private sealed partial class ArrayElementAccessor : MemberAccessor {
		private int index;
		private Array array;

		public override Type AsType() {
			return array.GetType().GetElementType();
		}

		public override StackValue Clone() {
			return new ArrayElementAccessor(array, index);
		}

		public override void SetValue(object value) {
			// Array.SetValue does not widen or narrow primitives, so the incoming value is first
			// converted to the element type; for example an Int32 of 200 stored into a byte[]
			// becomes (byte)200. Convert throws OverflowException when the value is out of range,
			// such as 300 for a byte. A uint or ulong element takes the value's bits, since the
			// stack holds uint.MaxValue as -1; a bool element takes nonzero as true. Other element
			// types are stored unconverted.
			switch (Type.GetTypeCode(array.GetType().GetElementType())) {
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
				// A value outside the Int64 range throws OverflowException here.
				value = unchecked((uint)Convert.ToInt64(value));
				break;

			case TypeCode.Int64:
				value = Convert.ToInt64(value);
				break;

			case TypeCode.UInt64:
				// A ulong passes unchanged because Convert.ToInt64 would throw above
				// long.MaxValue; any other value keeps its bits, so -1 becomes ulong.MaxValue.
				value = value is ulong ? value : unchecked((ulong)Convert.ToInt64(value));
				break;

			case TypeCode.Boolean:
				value = Convert.ToBoolean(value);
				break;

			case TypeCode.Single:
				value = Convert.ToSingle(value);
				break;
			}
			array.SetValue(value, index);
		}

		public override object GetValue() {
			return array.GetValue(index);
		}

		public override void SetFieldValue(FieldInfo info, object value) {
			// For a struct element this is a boxed copy, so setting the field alone would not
			// change the array. The box is therefore written back, and the switch in SetValue
			// leaves it unconverted since its type code is Object. A reference-type element is
			// changed in place and needs no write-back.
			object obj = GetValue();
			info.SetValue(obj, value);

			if (obj is ValueType) {
				SetValue(obj);
			}
		}
	}

	private sealed class MethodAccessor : AccessorBase {
		private MethodBase method;

		public MethodAccessor(MethodBase method) {
			this.method = method;
		}

		/// <summary>
		/// Truth means a method is held.
		/// </summary>
		public override bool AsBoolean() {
			return method != null;
		}

		public override StackValue Clone() {
			return new MethodAccessor(method);
		}

		public override void SetValue(object value) {
			method = (MethodBase) value;
		}

		public override object GetValue() {
			return method;
		}

		public override Type AsType() {
			return typeof(MethodBase);
		}

		public override IntPtr AsIntPtr() {
			// Returns the native entry-point address of the held method through its runtime
			// handle.
			return method.MethodHandle.GetFunctionPointer();
		}
	}

	private sealed partial class IntPtrAccessor : AccessorBase {
		private StackValue inner;
		private IntPtr handle;

		/// <summary>
		/// A 32-bit process gets an Int32Value and a 64-bit one an Int64Value, so numeric
		/// conversions follow the native word size.
		/// </summary>
		private static StackValue CreateWrapper(IntPtr p) {
			if (IntPtr.Size == 4)
				return new Int32Value(p.ToInt32());
			else
				return new Int64Value(p.ToInt64());
		}

		public override double AsDouble() {
			return inner.AsDouble();
		}

		public override object ConvertTo(Type type, bool isUnsigned) {
			return inner.ConvertTo(type, isUnsigned);
		}

		public override uint AsUInt32() {
			return inner.AsUInt32();
		}

		/// <summary>
		/// AsIntPtr, GetValue, AsPointer and AsBoolean read the handle directly; every other
		/// conversion goes through the integer wrapper.
		/// </summary>
		public override IntPtr AsIntPtr() {
			return handle;
		}

		public override object GetValue() {
			return handle;
		}

		public override UIntPtr AsNativeInt() {
			return inner.AsNativeInt();
		}

		public override byte AsByte() {
			return inner.AsByte();
		}

		public override TypeCode GetTypeCode() {
			return inner.GetTypeCode();
		}

		/// <summary>
		/// Both fields are replaced together so the handle and its integer wrapper always agree.
		/// </summary>
		public override void SetValue(object value) {
			handle = (IntPtr) value;
			inner = CreateWrapper(handle);
		}

		public override ushort AsUInt16() {
			return inner.AsUInt16();
		}

		public override StackValue Clone() {
			// The clone is rebuilt from the handle alone, with its own wrapper.
			return new IntPtrAccessor(handle);
		}

		public override sbyte AsSByte() {
			return inner.AsSByte();
		}

		public override unsafe void* AsPointer() {
			return handle.ToPointer();
		}

		public override short AsInt16() {
			return inner.AsInt16();
		}

		public override float AsSingle() {
			return inner.AsSingle();
		}

		public override bool AsBoolean() {
			return handle != IntPtr.Zero;
		}

		public override ulong AsUInt64() {
			return inner.AsUInt64();
		}

		public override long AsInt64() {
			return inner.AsInt64();
		}

		public override int AsInt32() {
			return inner.AsInt32();
		}
	}

	private sealed partial class UIntPtrAccessor : AccessorBase {
		private StackValue accessor;
		private UIntPtr handle;

		private static StackValue CreateWrapper(UIntPtr p) {
			// The cast keeps the bits in an unchecked context, so on a 32-bit process a handle of
			// 0xFFFFFFFF is held as Int32 -1 and signed conversions see a negative number.
			if (IntPtr.Size == 4)
				return new Int32Value((int) p.ToUInt32());
			else
				return new Int64Value((long) p.ToUInt64());
		}

		public override byte AsByte() {
			return accessor.AsByte();
		}

		public override ulong AsUInt64() {
			return accessor.AsUInt64();
		}

		public override int AsInt32() {
			return accessor.AsInt32();
		}

		public override ushort AsUInt16() {
			return accessor.AsUInt16();
		}

		public override bool AsBoolean() {
			// Truth and AsPointer use the handle directly, so they are not affected by the signed
			// reinterpretation in the wrapper.
			return handle != UIntPtr.Zero;
		}

		public override void SetValue(object value) {
			handle = (UIntPtr) value;
			accessor = CreateWrapper(handle);
		}

		public override unsafe void* AsPointer() {
			return handle.ToPointer();
		}

		public override StackValue Clone() {
			return new UIntPtrAccessor(handle);
		}

		public override IntPtr AsIntPtr() {
			// Goes through the signed wrapper, unlike AsNativeInt, which returns the stored handle
			// unchanged.
			return accessor.AsIntPtr();
		}

		public override object ConvertTo(Type type, bool isUnsigned) {
			return accessor.ConvertTo(type, isUnsigned);
		}

		public override long AsInt64() {
			return accessor.AsInt64();
		}

		public override sbyte AsSByte() {
			return accessor.AsSByte();
		}

		public override UIntPtr AsNativeInt() {
			return handle;
		}

		public override short AsInt16() {
			return accessor.AsInt16();
		}

		public override TypeCode GetTypeCode() {
			return accessor.GetTypeCode();
		}

		public override double AsDouble() {
			return accessor.AsDouble();
		}

		public override Type AsType() {
			return typeof(UIntPtr);
		}

		public override uint AsUInt32() {
			return accessor.AsUInt32();
		}
	}
}
