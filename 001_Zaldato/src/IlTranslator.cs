using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

public partial class IlTranslator
{
	private void EmitCompare()
	{
		StackValue right = this.stack.Pop();
		StackValue left = this.stack.Pop();
		// Bit 0x40 of the flag byte selects unsigned or unordered comparison; the operands were
		// pushed left first, so right pops first.
		bool unsignedCompare = (this.reader.ReadByte() & 0x40) != 0;
		TypeCode typeCode = GetCommonTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Object:
			this.stack.Add(ConstantExpression.CompareValues(left, right));
			return;
		case TypeCode.Int32:
			this.stack.Add(Int32Value.Compare(left, right, unsignedCompare));
			return;
		case TypeCode.UInt32:
		case TypeCode.UInt64:
			this.stack.Add(CastFactory.CompareConvertible(left, right, unsignedCompare));
			return;
		case TypeCode.Int64:
			this.stack.Add(Int64Value.Compare(left, right, unsignedCompare));
			return;
		case TypeCode.Single:
			this.stack.Add(SingleValue.Compare(left, right, unsignedCompare));
			return;
		case TypeCode.Double:
			this.stack.Add(DoubleValue.Compare(left, right, unsignedCompare));
			return;
		default:
			throw new InvalidOperationException();
		}
	}

	private void EmitBoxedValue()
	{
		// A null box cannot be unboxed to a non-nullable value type and fails like the runtime
		// does. A value type must match the boxed type exactly, and a Nullable<T> takes a boxed T
		// or null. A reference type takes null or any instance of it, as a cast does; other
		// values fall through to a per-type-code cast, which also throws on mismatch.
		Type targetType = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		object value = this.stack.Pop().GetBoxedValue();
		Type nullableOf = Nullable.GetUnderlyingType(targetType);
		if (value == null && targetType.IsValueType && nullableOf == null)
		{
			throw new NullReferenceException();
		}
		if (targetType.IsValueType || value == null || targetType.IsInstanceOfType(value))
		{
			if (targetType.IsValueType && value != null && (nullableOf ?? targetType) != value.GetType())
			{
				throw new InvalidCastException();
			}
			this.stack.Add(this.CreateStackValue(value, targetType));
			return;
		}
		TypeCode typeCode = Type.GetTypeCode(targetType);
		switch (typeCode)
		{
		case TypeCode.Boolean:
			this.stack.Add(new BoolValue((bool)value));
			return;
		case TypeCode.Char:
			this.stack.Add(new CharValue((char)value));
			return;
		case TypeCode.SByte:
			this.stack.Add(new SByteValue((sbyte)value));
			return;
		case TypeCode.Byte:
			this.stack.Add(new ByteValue((byte)value));
			return;
		case TypeCode.Int16:
			this.stack.Add(new Int16Value((short)value));
			return;
		case TypeCode.UInt16:
			this.stack.Add(new UInt16Value((ushort)value));
			return;
		case TypeCode.Int32:
			this.stack.Add(new Int32Value((int)value));
			return;
		case TypeCode.UInt32:
			this.stack.Add(new UInt32Value((uint)value));
			return;
		case TypeCode.Int64:
			this.stack.Add(new Int64Value((long)value));
			return;
		case TypeCode.UInt64:
			this.stack.Add(new UInt64Value((ulong)value));
			return;
		case TypeCode.Single:
			this.stack.Add(new SingleValue((float)value));
			return;
		case TypeCode.Double:
			this.stack.Add(new DoubleValue((double)value));
			return;
		default:
			throw new InvalidCastException();
		}
	}

	private void EmitThrowState()
	{
		// Nonzero filter result means this handler accepts the exception: drop its region, push
		// the exception for the handler body and jump to its start. Zero keeps searching outer
		// handlers.
		if (this.stack.Pop().ToInt32() != 0)
		{
			this.handlerTable.Pop();
			this.stack.Add(new ConstantExpression(this.pendingException));
			this.reader.Set(this.activeScope.GetStart());
			this.activeScope = null;
			return;
		}
		this.ProcessExceptionHandlers();
	}

	private void EmitArrayFromObject()
	{
		StackValue index = this.stack.Pop();
		Array array = this.stack.Pop().GetBoxedValue() as Array;
		if (array == null)
		{
			throw new ArgumentException();
		}
		this.stack.Add(new ArrayAccess(array, index.ToInt32()));
	}

	private void ThrowException()
	{
		Exception ex = this.stack.Pop().GetBoxedValue() as Exception;
		if (ex == null)
		{
			throw new ArgumentException();
		}
		throw ex;
	}

	private unsafe void EmitPointerLoad()
	{
		Type elementType = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		StackValue value;
		// A null stays null; a boxed Pointer is unwrapped to its address, anything else is read as
		// a native integer, then the element type is applied.
		if (!(value = this.stack.Pop()).IsNullValue())
		{
			object boxed = value.GetBoxedValue();
			if (!(boxed is Pointer))
			{
				value = new PointerValue(value.ToIntPtr(), elementType);
			}
			else
			{
				value = new PointerValue(new IntPtr(Pointer.Unbox(value.GetBoxedValue())), elementType);
			}
		}
		this.stack.Add(this.CreateStackValue(value, elementType));
	}

	private void EmitCheckedCast()
	{
		Type targetType = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		StackValue value = this.stack.Pop();
		// On success the original value is pushed back unchanged, not a converted copy.
		if (!this.IsInstanceOfType(value.GetBoxedValue(), targetType))
		{
			throw new InvalidCastException();
		}
		this.stack.Add(value);
	}

	private void EmitBinaryOp()
	{
		StackValue right = this.stack.Pop();
		StackValue left = this.stack.Pop();
		byte flags = this.reader.ReadByte();
		// Bit 0x40 and bit 0x20 of the flag byte are read independently, so both may be set at
		// once.
		bool asUnsigned = (flags & 0x40) != 0;
		bool checkOverflow = (flags & 0x20) != 0;
		TypeCode typeCode = GetCommonTypeCode(right, left);
		switch (typeCode)
		{
		case TypeCode.Int32:
			this.stack.Add(Int32Value.Add(right, left, checkOverflow, asUnsigned));
			return;
		case TypeCode.UInt32:
		case TypeCode.UInt64:
			this.stack.Add(CastFactory.AddValues(right, left, checkOverflow, asUnsigned));
			return;
		case TypeCode.Int64:
			this.stack.Add(Int64Value.Add(right, left, checkOverflow, asUnsigned));
			return;
		case TypeCode.Single:
			this.stack.Add(SingleValue.Add(right, left, checkOverflow, asUnsigned));
			return;
		case TypeCode.Double:
			this.stack.Add(DoubleValue.Add(right, left, checkOverflow, asUnsigned));
			return;
		default:
			throw new InvalidOperationException();
		}
	}

	private void Rethrow()
	{
		if (this.pendingException == null)
		{
			throw new InvalidOperationException();
		}
		throw this.pendingException;
	}

	/// <summary>
	/// Cache is shared by every instance and thread, so each lookup and insert runs under the
	/// dictionary's lock; a token resolves against the module only once.
	/// </summary>
	private Type ResolveTypeToken(int token)
	{
		Dictionary<int, object> dictionary = IlTranslator.boxedConstants;
		bool lockTaken = false;
		Monitor.Enter(dictionary, ref lockTaken);
		Type result;
		try
		{
			object cached;
			Type resolved;
			if (!IlTranslator.boxedConstants.TryGetValue(token, out cached))
			{
				resolved = IlTranslator.module.ResolveType(token);
				IlTranslator.boxedConstants.Add(token, resolved);
				result = resolved;
			}
			else
			{
				result = (Type)cached;
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(dictionary);
			}
		}
		return result;
	}

	private void EmitArrayStore()
	{
		Type type = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		StackValue value = this.stack.Pop();
		StackValue index = this.stack.Pop();
		// Pop order is value, then index, then array, the reverse of push order.
		Array array = this.stack.Pop().GetBoxedValue() as Array;
		if (array == null)
		{
			throw new ArgumentException();
		}
		// Converts twice: first to the token's type, then to the array's actual element type, so
		// SetValue receives a matching boxed object.
		StackValue converted = this.CreateStackValue(value, type);
		Type elementType = array.GetType().GetElementType();
		array.SetValue(this.CreateStackValue(converted, elementType).GetBoxedValue(), index.ToInt32());
	}

	private void EmitUnbox()
	{
		Type type = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		object value = this.stack.Pop().ConvertTo(type, true);
		this.stack.Add(this.CreateStackValue(value, type));
	}

	private void EmitCallArguments()
	{
		// Target offset comes from the instruction; the popped value is saved as the resume point
		// and restored last.
		int target = this.reader.ReadIntAtOffset();
		this.reader.Save(this.stack.Pop().ToInt32());
		List<int> finallyStarts = new List<int>();
		// Pop every protected region whose key is below the target, since leaving jumps out of
		// them; each finally handler found must run before reaching the target.
		while (this.handlerTable.GetDepth() != 0 && target > this.handlerTable.Peek().GetKey())
		{
			List<ExceptionHandler> handlers = this.handlerTable.Pop().GetSegments();
			for (int i = 0; i < handlers.Count; i++)
			{
				ExceptionHandler handler = handlers[i];
				if (handler.GetFlags() == 2)
				{
					finallyStarts.Add(handler.GetStart());
				}
			}
		}
		// Saved in reverse so the innermost finally, collected first, is restored first and outer
		// ones follow in order.
		for (int i = finallyStarts.Count; i > 0; i--)
		{
			this.reader.Save(finallyStarts[i - 1]);
		}
		// Leaving a protected block ends any exception being handled, so it is cleared before
		// resuming.
		this.pendingException = null;
		this.stack.RemoveAtIndex();
		this.reader.Restore();
	}

	private void EmitLoadInt()
	{
		this.stack.Add(new Int32Value(this.reader.ReadIntAtOffset()));
	}

	private void EmitStoreField()
	{
		short index = this.reader.ReadShort();
		StackValue target = this.stack.GetItem(index);
		StackValue value = this.stack.Pop();
		// An existing slot keeps its type and the value is converted into it; an empty slot only
		// accepts null.
		if (target != null)
		{
			target.SetValueObject(this.CreateStackValue(value, target.GetValueType()).GetBoxedValue());
			return;
		}
		if (!value.IsNullValue())
		{
			throw new ArgumentException();
		}
		this.stack.SetItem(index, value);
	}

	private void EmitLoadElement()
	{
		short index = this.reader.ReadShort();
		// Cloned so later stores to the slot do not change the pushed copy.
		this.stack.Add(this.stack.GetItem(index).Clone());
	}

	private void EmitNewArrayInstance()
	{
		Type elementType = this.ResolveTypeToken(this.reader.ReadIntAtOffset());
		// Array length is the popped value; a negative length makes Array.CreateInstance throw.
		this.stack.Add(new ArrayValue(Array.CreateInstance(elementType, this.stack.Pop().ToInt32())));
	}

	private void EmitConvert()
	{
		StackValue value = this.stack.Pop();
		TypeCode typeCode = value.GetStackTypeCode();
		// Only 32- and 64-bit integers support bitwise complement; other stack types fail.
		if (typeCode == TypeCode.Int32)
		{
			this.stack.Add(Int32Value.OnesComplement(value));
			return;
		}
		if (typeCode == TypeCode.Int64)
		{
			this.stack.Add(Int64Value.BitwiseNot(value));
			return;
		}
		throw new InvalidOperationException();
	}
}
