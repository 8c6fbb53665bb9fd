/*
 * Nested value wrappers that each hold a different kind of storage: a boxed pointer, a boxed
 * struct, an array, a method, a struct field, an array slot, or another wrapper that adds memory
 * barriers. Callers read and write through GetValue and SetValue, and convert with the ToXxx
 * methods. Member accessors write back through their source or array, so a change to a boxed
 * struct reaches the container that holds it. Pointer values convert to Int32 or Int64 depending
 * on the process pointer size.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class ValueAccessors
{
	private sealed partial class ArrayElementValue : AccessorBase
	{
		/// <summary>
		/// Unboxes the System.Reflection.Pointer held in rawValue to get the raw address.
		/// </summary>
		public unsafe override void* ToPointer()
		{
			return Pointer.Unbox(rawValue);
		}
		public override nuint GetNativeUInt()
		{
			return this.inner.GetNativeUInt();
		}
		/// <summary>
		/// Returns the integer type that matches the pointer width: Int32 in a 32-bit process,
		/// Int64 in a 64-bit one. Subtract uses this to choose its arithmetic width.
		/// </summary>
		public override System.TypeCode GetTypeCode()
		{
			if (System.IntPtr.Size == 4)
			{
				return System.TypeCode.Int32;
			}
			return System.TypeCode.Int64;
		}
		public override bool ToBoolean()
		{
			return rawValue != null;
		}
		/// <summary>
		/// At least one operand must be an ArrayElementValue; that operand supplies the width and
		/// the pointer type of the result. For example, in a 64-bit process with signed operands,
		/// 0x1010 minus 0x1000 yields a pointer to address 0x10.
		/// </summary>
		public unsafe static ConvertibleValue Subtract(ConvertibleValue left, ConvertibleValue right, bool checkOverflow, bool isUnsigned)
		{
			ArrayElementValue pointerValue;
			if (left is ArrayElementValue)
			{
				pointerValue = (ArrayElementValue)left;
			}
			else
			{
				pointerValue = (ArrayElementValue)right;
			}
			nint difference;
			if (pointerValue.GetTypeCode() == System.TypeCode.Int32)
			{
				int result;
				// In unsigned mode the subtraction wraps in uint and is then reinterpreted as int.
				// For 5 minus 7, unchecked gives 0xFFFFFFFE, which is -2, while checked throws
				// OverflowException.
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					result = checkOverflow ? (int)checked(leftValue - rightValue) : (int)(leftValue - rightValue);
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				difference = new System.IntPtr(result);
			}
			else
			{
				long result;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					result = checkOverflow ? (long)checked(leftValue - rightValue) : (long)(leftValue - rightValue);
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				}
				difference = new System.IntPtr(result);
			}
			// The difference is boxed again as a pointer of the operand's runtime type, so pointer
			// arithmetic gives back a pointer rather than a plain integer.
			void* ptr = ((System.IntPtr)difference).ToPointer();
			object boxed = Pointer.Box(ptr, pointerValue.GetRuntimeType());
			System.Type type = pointerValue.GetRuntimeType();
			return new ArrayElementValue(boxed, type);
		}
		/// <summary>
		/// A null value becomes address zero; any other value must be a boxed Pointer. The address
		/// is returned as an IntValue or a LongValue to match the process pointer size.
		/// </summary>
		private unsafe static ConvertibleValue FromObject(object value)
		{
			nint pointer;
			if (value != null)
			{
				pointer = new System.IntPtr(Pointer.Unbox(value));
			}
			else
			{
				pointer = System.IntPtr.Zero;
			}
			if (System.IntPtr.Size == 4)
			{
				int value32 = ((System.IntPtr)pointer).ToInt32();
				return new IntValue(value32);
			}
			long value64 = ((System.IntPtr)pointer).ToInt64();
			return new LongValue(value64);
		}
		/// <summary>
		/// The integer conversions delegate to the inner value rather than reading rawValue.
		/// </summary>
		public override short ToInt16()
		{
			return inner.ToInt16();
		}
		public override long ToInt64()
		{
			return inner.ToInt64();
		}
		public override ushort ToUInt16()
		{
			return inner.ToUInt16();
		}
		public override sbyte ToSByte()
		{
			return inner.ToSByte();
		}
		public override byte ToByte()
		{
			return inner.ToByte();
		}
		public override int ToInt32()
		{
			return inner.ToInt32();
		}
	}
	private sealed partial class HandleToken : AccessorBase
	{
		/// <summary>
		/// Holds a boxed struct or null. SetValue enforces that it is never a reference type.
		/// </summary>
		private object boxedValue;
		public override System.Type GetRuntimeType()
		{
			return typeof(System.ValueType);
		}
		/// <summary>
		/// Makes a field-by-field clone of the box. Activator.CreateInstance builds a default
		/// instance, then every public and nonpublic instance field is copied into it. Later field
		/// writes on the copy therefore leave the original box unchanged, but reference-typed
		/// fields still point to the same objects.
		/// </summary>
		public override ConvertibleValue Copy()
		{
			object copy;
			if (boxedValue != null)
			{
				System.Type type = boxedValue.GetType();
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				copy = System.Activator.CreateInstance(type);
				foreach (FieldInfo fieldInfo in fields)
				{
					fieldInfo.SetValue(copy, fieldInfo.GetValue(boxedValue));
				}
			}
			else
			{
				copy = null;
			}
			return new HandleToken(copy);
		}
		public override object GetValue()
		{
			return boxedValue;
		}
		public override void SetValue(object value)
		{
			// Null is accepted; any reference-type value throws ArgumentException.
			if (value != null && !(value is System.ValueType))
			{
				throw new System.ArgumentException();
			}
			boxedValue = value;
		}
	}
	/// <summary>
	/// Wraps an array reference. Copy shares that same array, so element changes made through
	/// either wrapper are visible through both. SetValue throws InvalidCastException if the value
	/// is not an array.
	/// </summary>
	private sealed class ArgumentsValue : AccessorBase
	{
		private System.Array array;
		public ArgumentsValue(System.Array value)
		{
			array = value;
		}
		public override void SetValue(object value)
		{
			array = (System.Array)value;
		}
		public override object GetValue()
		{
			return array;
		}
		public override bool ToBoolean()
		{
			if (array != null)
			{
				return true;
			}
			return false;
		}
		public override ConvertibleValue Copy()
		{
			return new ArgumentsValue(array);
		}
	}
	/// <summary>
	/// Base for accessors that point at a storage location instead of holding a value. They report
	/// IsNothing as true unless a subclass overrides it.
	/// </summary>
	private abstract class MemberAccessor : AccessorBase
	{
		public override bool IsNothing()
		{
			return true;
		}
	}
	private sealed partial class BoxedValue : MemberAccessor
	{
		/// <summary>
		/// Every operation forwards to target. Copy reuses the same target, so a write through the
		/// copy reaches the same storage.
		/// </summary>
		private ConvertibleValue target;
		public override ConvertibleValue Copy()
		{
			return new BoxedValue(target);
		}
		public override object GetValue()
		{
			return target.GetValue();
		}
		public override void SetField(FieldInfo field, object value)
		{
			target.SetField(field, value);
		}
		public override System.Type GetRuntimeType()
		{
			return target.GetRuntimeType();
		}
		public override void SetValue(object value)
		{
			target.SetValue(value);
		}
		public override bool ToBoolean()
		{
			return target != null;
		}
	}
	/// <summary>
	/// Wraps inner with a full fence after each read and before each write. Reads cannot move past
	/// later operations and writes cannot move ahead of earlier ones, which gives volatile-style
	/// ordering.
	/// </summary>
	private sealed class PopNode : AccessorBase
	{
		private ConvertibleValue inner;
		public override System.Type GetRuntimeType()
		{
			return inner.GetRuntimeType();
		}
		public override System.TypeCode GetTypeCode()
		{
			return inner.GetTypeCode();
		}
		public override bool IsNothing()
		{
			return inner.IsNothing();
		}
		public override AccessorBase ToCell()
		{
			return this;
		}
		public override ConvertibleValue Copy()
		{
			// Copying is not supported and always throws InvalidOperationException.
			throw new System.InvalidOperationException();
		}
		public override object GetValue()
		{
			object result = inner.GetValue();
			Thread.MemoryBarrier();
			return result;
		}
		public override void SetField(FieldInfo field, object value)
		{
			Thread.MemoryBarrier();
			inner.SetField(field, value);
		}
		public override bool ToBoolean()
		{
			bool result = inner.ToBoolean();
			Thread.MemoryBarrier();
			return result;
		}
		public override void SetValue(object value)
		{
			Thread.MemoryBarrier();
			inner.SetValue(value);
		}
		public override float ToSingle()
		{
			float result = inner.ToSingle();
			Thread.MemoryBarrier();
			return result;
		}
		public override double ToDouble()
		{
			double result = inner.ToDouble();
			Thread.MemoryBarrier();
			return result;
		}
		public override ulong ToUInt64()
		{
			ulong result = inner.ToUInt64();
			Thread.MemoryBarrier();
			return result;
		}
		public override ushort ToUInt16()
		{
			ushort result = inner.ToUInt16();
			Thread.MemoryBarrier();
			return result;
		}
		public override short ToInt16()
		{
			short result = inner.ToInt16();
			Thread.MemoryBarrier();
			return result;
		}
		public override uint ToUInt32()
		{
			uint result = inner.ToUInt32();
			Thread.MemoryBarrier();
			return result;
		}
		public override long ToInt64()
		{
			long result = inner.ToInt64();
			Thread.MemoryBarrier();
			return result;
		}
		public override sbyte ToSByte()
		{
			sbyte result = inner.ToSByte();
			Thread.MemoryBarrier();
			return result;
		}
		public override byte ToByte()
		{
			byte result = inner.ToByte();
			Thread.MemoryBarrier();
			return result;
		}
		public override int ToInt32()
		{
			int result = inner.ToInt32();
			Thread.MemoryBarrier();
			return result;
		}
	}
	private sealed partial class ArrayElement : MemberAccessor
	{
		/// <summary>
		/// second is the working value and first mirrors it. ToBoolean checks only second.
		/// </summary>
		private ConvertibleValue first;
		private ConvertibleValue second;
		public override bool ToBoolean()
		{
			if (second == null)
			{
				return false;
			}
			return true;
		}
		public override System.Type GetRuntimeType()
		{
			return second.GetRuntimeType();
		}
		public override object GetValue()
		{
			return second.GetValue();
		}
		public override ConvertibleValue Copy()
		{
			return new ArrayElement(second, first);
		}
		public override void SetValue(object value)
		{
			// The write goes to second first, then second's resulting value is pushed into first.
			// This keeps both in step even if second converts the value it stores.
			second.SetValue(value);
			first.SetValue(second.GetValue());
		}
	}
	private sealed partial class FieldAccessor : MemberAccessor
	{
		private ConvertibleValue source;
		private FieldInfo field;
		public override ConvertibleValue Copy()
		{
			return new FieldAccessor(field, source);
		}
		/// <summary>
		/// If source is a pointer and the field belongs to a struct, the struct is marshalled from
		/// that address as a copy and the field is read from the copy. Otherwise the field is read
		/// directly from source's value.
		/// </summary>
		public override object GetValue()
		{
			object instance;
			if (source.GetRuntimeType().IsPointer && field.DeclaringType.IsValueType)
			{
				nint pointer = source.ToIntPtr();
				instance = Marshal.PtrToStructure(pointer, field.DeclaringType);
			}
			else
			{
				instance = source.GetValue();
			}
			return field.GetValue(instance);
		}
		public override System.Type GetRuntimeType()
		{
			return field.FieldType;
		}
		/// <summary>
		/// Writes go through source.SetField so that a value-type source can store the modified
		/// struct back.
		/// </summary>
		public override void SetValue(object value)
		{
			source.SetField(field, value);
		}
	}
	private sealed partial class ArrayElementAccessor : MemberAccessor
	{
		private int index;
		private System.Array array;
		public override ConvertibleValue Copy()
		{
			return new ArrayElementAccessor(array, index);
		}
		public override object GetValue()
		{
			return array.GetValue(index);
		}
		/// <summary>
		/// Array.SetValue does not narrow integral values, so the value is first converted to the
		/// element type. For example, Int32 5 stored into a byte[] becomes byte 5, while 300 throws
		/// OverflowException. Element types not listed in the switch pass through unchanged.
		/// </summary>
		public override void SetValue(object value)
		{
			System.Type elementType = array.GetType().GetElementType();
			switch (System.Type.GetTypeCode(elementType))
			{
			case System.TypeCode.Char:
				value = Convert.ToChar(value);
				break;
			case System.TypeCode.SByte:
				value = Convert.ToSByte(value);
				break;
			case System.TypeCode.Byte:
				value = Convert.ToByte(value);
				break;
			case System.TypeCode.Int16:
				value = Convert.ToInt16(value);
				break;
			case System.TypeCode.UInt16:
				value = Convert.ToUInt16(value);
				break;
			case System.TypeCode.Int32:
				value = Convert.ToInt32(value);
				break;
			case System.TypeCode.UInt32:
				value = Convert.ToUInt32(value);
				break;
			case System.TypeCode.Int64:
				value = Convert.ToInt64(value);
				break;
			case System.TypeCode.UInt64:
				value = Convert.ToUInt64(value);
				break;
			}
			array.SetValue(value, index);
		}
		/// <summary>
		/// For struct elements, GetValue returns a boxed copy. The field is set on that box and the
		/// box is written back into the slot, otherwise the change would be lost. Reference-type
		/// elements are modified in place.
		/// </summary>
		public override void SetField(FieldInfo field, object value)
		{
			object instance = GetValue();
			field.SetValue(instance, value);
			if (instance is System.ValueType)
			{
				SetValue(instance);
			}
		}
		public override System.Type GetRuntimeType()
		{
			System.Type type = array.GetType();
			return type.GetElementType();
		}
	}
	private sealed partial class MethodAccessor : AccessorBase
	{
		private System.Reflection.MethodBase method;
		public override ConvertibleValue Copy()
		{
			return new MethodAccessor(method);
		}
		/// <summary>
		/// Resolves the native entry point through the method's runtime handle.
		/// </summary>
		public override nint GetFunctionPointer()
		{
			RuntimeMethodHandle runtimeMethodHandle = method.MethodHandle;
			return runtimeMethodHandle.GetFunctionPointer();
		}
		public override bool ToBoolean()
		{
			return method != null;
		}
		public override object GetValue()
		{
			return method;
		}
		/// <summary>
		/// A null value is accepted; a value that is not a MethodBase throws InvalidCastException.
		/// </summary>
		public override void SetValue(object value)
		{
			System.Reflection.MethodBase methodBase = (System.Reflection.MethodBase)value;
			method = methodBase;
		}
	}
	private sealed partial class OffsetAccessor : AccessorBase
	{
		private ConvertibleValue inner;
		private nint handle;
		/// <summary>
		/// The conversions read through inner; the stored handle plays no part in them.
		/// </summary>
		public override short ToInt16()
		{
			return inner.ToInt16();
		}
		public override double ToDouble()
		{
			return inner.ToDouble();
		}
	}
}
