using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;

public partial class CallDispatcher
{
	private void ApplyBinaryOp()
	{
		// Operands come off in reverse, so the first pop is the right operand and the second is
		// the left.
		CallDispatcher.StackValue right = this.Stack.RemoveLast();
		CallDispatcher.StackValue left = this.Stack.RemoveLast();
		byte flags = this.Reader.ReadByte();
		// Flag bits are read from the instruction byte: bit 32 is passed as the last argument to
		// the operation, bit 8 as the one before it.
		bool isUnsigned = (flags & 32) != 0;
		bool checkOverflow = (flags & 8) != 0;
		// Both operands are brought to a common type code first; combinations with no case throw
		// InvalidOperationException.
		switch (CommonTypeCode(right, left))
		{
		case TypeCode.Int32:
			this.Stack.Add(CallDispatcher.BinaryFactory.AddInt32(right, left, checkOverflow, isUnsigned));
			return;
		case TypeCode.Int64:
			this.Stack.Add(CallDispatcher.ComparisonOp.AddInt64(right, left, checkOverflow, isUnsigned));
			return;
		case TypeCode.Single:
			this.Stack.Add(CallDispatcher.SingleValue.Add(right, left, checkOverflow, isUnsigned));
			return;
		case TypeCode.Double:
			this.Stack.Add(CallDispatcher.ArithmeticOp.Add(right, left, checkOverflow, isUnsigned));
			return;
		case TypeCode.UInt32:
		case TypeCode.UInt64:
			this.Stack.Add(CallDispatcher.Comparer.AddOffset(right, left, checkOverflow, isUnsigned));
			return;
		}
		throw new InvalidOperationException();
	}

	private void WrapValue()
	{
		this.Stack.Add(new CallDispatcher.BarrierAccessor(this.Stack.RemoveLast()));
	}

	private void ApplyConversion()
	{
		CallDispatcher.StackValue right = this.Stack.RemoveLast();
		CallDispatcher.StackValue left = this.Stack.RemoveLast();
		bool isUnsigned = (this.Reader.ReadByte() & 32) != 0;
		// The operands are passed in push order, left then right.
		switch (CommonTypeCode(left, right))
		{
		case TypeCode.Object:
			this.Stack.Add(CallDispatcher.NullValue.CompareValues(left, right));
			return;
		case TypeCode.Int32:
			this.Stack.Add(CallDispatcher.BinaryFactory.SelectInt32(left, right, isUnsigned));
			return;
		case TypeCode.Int64:
			this.Stack.Add(CallDispatcher.ComparisonOp.SelectInt64(left, right, isUnsigned));
			return;
		case TypeCode.Single:
			this.Stack.Add(CallDispatcher.SingleValue.Compare(left, right, isUnsigned));
			return;
		case TypeCode.Double:
			this.Stack.Add(CallDispatcher.ArithmeticOp.Compare(left, right, isUnsigned));
			return;
		case TypeCode.UInt32:
		case TypeCode.UInt64:
			this.Stack.Add(CallDispatcher.Comparer.Merge(left, right, isUnsigned));
			return;
		}
		throw new InvalidOperationException();
	}

	private void ThrowPending()
	{
		// A nonzero flag enters the current handler: its row is popped, the pending exception is
		// pushed, and execution jumps to the member's end.
		if (this.Stack.RemoveLast().ToInt32() != 0)
		{
			this.Finalizer.PopRow();
			this.Stack.Add(new CallDispatcher.NullValue(this.PendingException));
			this.Reader.WriteInt(this.CurrentMember.GetEnd());
			this.CurrentMember = null;
			return;
		}
		this.ResolveReferences();
	}

	private void CreateUninitializedValue()
	{
		Type type = this.GetCachedType(this.Reader.ReadInt32());
		CallDispatcher.StackValue target = this.Stack.RemoveLast();
		object value = null;
		bool isValueType = type.IsValueType;
		// Non-nullable value types get a zeroed instance without running a constructor; reference
		// and Nullable types are assigned null.
		if (isValueType)
		{
			Type underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType == null)
			{
				value = FormatterServices.GetUninitializedObject(type);
			}
		}
		target.Assign(value);
	}

	private void CheckedCast()
	{
		Type type = this.GetCachedType(this.Reader.ReadInt32());
		CallDispatcher.StackValue value = this.Stack.RemoveLast();
		if (!this.IsValueAssignable(value.GetRawValue(), type))
		{
			throw new InvalidCastException();
		}
		this.Stack.Add(value);
	}

	private void ApplyTypeCast()
	{
		CallDispatcher.StackValue value = this.Stack.RemoveLast();
		this.Stack.Add(this.ConvertValue(value, value.GetValueType()));
	}

	public object ExecuteDispatch(object[] arguments, int startOffset)
	{
		this.Reader.WriteInt(startOffset);
		this.Stack.Add(new CallDispatcher.ArgumentArray(arguments));
		object result;
		try
		{
			while (true)
			{
				try
				{
					// Each opcode byte indexes the handler table directly; after the handler runs,
					// a zero read from the reader ends the loop.
					this.OpcodeHandlers[(uint)this.Reader.ReadByte()].Invoke();
					if (this.Reader.ReadInt() == 0)
					{
						break;
					}
				}
				catch (Exception ex)
				{
					// Only the first exception is recorded as pending; one raised while a
					// protected member is already being handled keeps the earlier exception.
					if (this.CurrentMember == null)
					{
						this.PendingException = ex;
					}
					// Control goes to the handler lookup instead of leaving the loop, so the same
					// exception can be caught by interpreted code.
					this.ResolveReferences();
				}
			}
			// The value left on top of the stack after the loop is the run's result.
			result = this.Stack.RemoveLast().GetRawValue();
		}
		finally
		{
			// Unmanaged blocks from this run are freed whether it returns or throws, and the list
			// is cleared so the next run starts empty.
			foreach (IntPtr current in this.AllocatedPointers)
			{
				Marshal.FreeHGlobal(current);
			}
			this.AllocatedPointers.Clear();
		}
		return result;
	}

	private FieldInfo GetCachedField(int token)
	{
		object cached;
		bool lockTaken = false;
		FieldInfo result;
		try
		{
			// Fields and types share one token cache, keyed by metadata token, so every lookup and
			// insert happens under the same lock.
			Monitor.Enter(CallDispatcher.Constants, ref lockTaken);
			if (!CallDispatcher.Constants.TryGetValue(token, out cached))
			{
				FieldInfo fieldInfo = CallDispatcher.CurrentModule.ResolveField(token);
				CallDispatcher.Constants.Add(token, fieldInfo);
				result = fieldInfo;
			}
			else
			{
				result = (FieldInfo)cached;
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(CallDispatcher.Constants);
			}
		}
		return result;
	}

	private void PushInt()
	{
		this.Stack.Add(new CallDispatcher.BinaryFactory(this.Reader.ReadInt32()));
	}

	private void StoreValue()
	{
		CallDispatcher.StackValue target = this.Stack.RemoveLast();
		CallDispatcher.StackValue source = this.Stack.RemoveLast();
		// The popped source value is converted to the target's type before it is stored.
		target.Assign(this.ConvertValue(source, target.GetValueType()).GetRawValue());
	}

	private void ResolveMemberHandle()
	{
		int token = this.Reader.ReadInt32();
		// The top byte of a metadata token is its table kind; it decides whether a type, field or
		// method handle is resolved.
		switch (token >> 24)
		{
		case 1:
		case 2:
		case 27:
			this.Stack.Add(new CallDispatcher.FieldCopier(CallDispatcher.CurrentModule.ModuleHandle.ResolveTypeHandle(token)));
			return;
		case 4:
			this.Stack.Add(new CallDispatcher.FieldCopier(CallDispatcher.CurrentModule.ModuleHandle.ResolveFieldHandle(token)));
			return;
		case 6:
		case 43:
			this.Stack.Add(new CallDispatcher.FieldCopier(CallDispatcher.CurrentModule.ModuleHandle.ResolveMethodHandle(token)));
			return;
		case 10:
			// This token kind can name either a method or a field, so the cached member is checked
			// to pick the matching handle.
			if (ResolveCachedMember(token).IsPrimitive)
			{
				this.Stack.Add(new CallDispatcher.FieldCopier(CallDispatcher.CurrentModule.ModuleHandle.ResolveMethodHandle(token)));
				return;
			}
			this.Stack.Add(new CallDispatcher.FieldCopier(CallDispatcher.CurrentModule.ModuleHandle.ResolveFieldHandle(token)));
			return;
		}
		throw new InvalidOperationException();
	}

	private void PushFieldReference()
	{
		FieldInfo field = this.GetCachedField(this.Reader.ReadInt32());
		CallDispatcher.StackValue instance = this.Stack.RemoveLast();
		this.Stack.Add(new CallDispatcher.FieldAccessor(field, instance));
	}

	static CallDispatcher()
	{
		CallDispatcher.CurrentModule = typeof(CallDispatcher).Module;
		CallDispatcher.Constants = new Dictionary<int, object>();
		CallDispatcher.DynamicMethodCache = new Dictionary<object, DynamicMethod>();
	}

	private void RethrowPending()
	{
		if (this.PendingException == null)
		{
			throw new InvalidOperationException();
		}
		throw this.PendingException;
	}

	private void LoadConstant()
	{
		// The slot index is a 16-bit operand, and a copy is pushed so later stores don't change
		// the stored slot.
		CallDispatcher.StackValue slot = this.Stack.GetAt(this.Reader.ReadInt16());
		this.Stack.Add(slot.Copy());
	}

	private void PushArrayInit()
	{
		CallDispatcher.StackValue index = this.Stack.RemoveLast();
		// A non-array value below the index makes element access throw ArgumentException.
		Array array = this.Stack.RemoveLast().GetRawValue() as Array;
		if (array == null)
		{
			throw new ArgumentException();
		}
		this.Stack.Add(new CallDispatcher.ArrayElementAccessor(array, index.ToInt32()));
	}

	private Type GetCachedType(int token)
	{
		object cached;
		bool lockTaken = false;
		Type type;
		try
		{
			Monitor.Enter(CallDispatcher.Constants, ref lockTaken);
			if (CallDispatcher.Constants.TryGetValue(token, out cached))
			{
				type = (Type)cached;
			}
			else
			{
				Type resolved = CallDispatcher.CurrentModule.ResolveType(token);
				CallDispatcher.Constants.Add(token, resolved);
				type = resolved;
			}
		}
		finally
		{
			if (lockTaken)
			{
				Monitor.Exit(CallDispatcher.Constants);
			}
		}
		return type;
	}

	private void PushTypeRef()
	{
		Type type = this.GetCachedType(this.Reader.ReadInt32());
		this.Stack.Add(new CallDispatcher.NullValue(this.ConvertValue(this.Stack.RemoveLast(), type).GetRawValue()));
	}

	private void PushString()
	{
		this.Stack.Add(new CallDispatcher.SingleValue(this.Reader.ReadSingle()));
	}
}
