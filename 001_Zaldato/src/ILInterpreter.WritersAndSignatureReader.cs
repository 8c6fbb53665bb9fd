using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ILInterpreter
{
	/// <summary>
	/// The string cache shares fieldCache with other entries keyed by token, so each token must map
	/// to a string here or the cast throws. The lock covers both the lookup and the Add, which
	/// keeps Add from throwing on a duplicate key under concurrent callers.
	/// </summary>
	private string ResolveCachedString(int token)
	{
		lock (fieldCache)
		{
			object cached;
			if (fieldCache.TryGetValue(token, out cached))
			{
				return (string)cached;
			}
			string value = currentModule.ResolveString(token);
			fieldCache.Add(token, value);
			return value;
		}
	}

	private void WriteNumber()
	{
		StackValue value = valueStack.PopItem();
		// Values that cannot convert become NaN instead of failing. Convertible values that are
		// NaN or infinite throw OverflowException and are not pushed back.
		if (!(value.GetBoxedValue() is IConvertible))
		{
			value = new DoubleValue(double.NaN);
		}
		else
		{
			double number = value.AsDouble();
			if (double.IsNaN(number) || double.IsInfinity(number))
			{
				throw new OverflowException();
			}
		}
		valueStack.AddItem(value);
	}

	private void WriteTyped()
	{
		Type type = GetCachedType(byteReader.ReadInt32());
		EvalStack stack = valueStack;
		StackValue value = valueStack.PopItem();
		stack.AddItem(ConvertToType(value, type));
	}

	private void WritePrimitive()
	{
		Type type = GetCachedType(byteReader.ReadInt32());
		object value = valueStack.PopItem().GetBoxedValue();
		// Null unboxes only to a Nullable<T> or a reference type; a Nullable<T> takes a boxed T.
		Type nullableOf = Nullable.GetUnderlyingType(type);
		if (value == null && type.IsValueType && nullableOf == null)
		{
			throw new NullReferenceException();
		}
		// For value types the runtime type must match exactly, so an Int32 asked as Int64 throws.
		// Widening is not attempted. A reference type takes null or any instance of it, as a cast
		// does.
		if (type.IsValueType || value == null || type.IsInstanceOfType(value))
		{
			if (type.IsValueType && value != null && (nullableOf ?? type) != value.GetType())
			{
				throw new InvalidCastException();
			}
			valueStack.AddItem(ConvertToType(value, type));
			return;
		}
		// This switch is reached only when the type is a reference type that the value is not an
		// instance of, and the unboxing casts still require the exact boxed type.
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Boolean:
				valueStack.AddItem(new BoolValue((bool)value));
				return;
			case TypeCode.Char:
				valueStack.AddItem(new CharValue((char)value));
				return;
			case TypeCode.SByte:
				valueStack.AddItem(new SByteValue((sbyte)value));
				return;
			case TypeCode.Byte:
				valueStack.AddItem(new ByteValue((byte)value));
				return;
			case TypeCode.Int16:
				valueStack.AddItem(new Int16Value((short)value));
				return;
			case TypeCode.UInt16:
				valueStack.AddItem(new UInt16Value((ushort)value));
				return;
			case TypeCode.Int32:
				valueStack.AddItem(new Int32Value((int)value));
				return;
			case TypeCode.UInt32:
				valueStack.AddItem(new UInt32Value((uint)value));
				return;
			case TypeCode.Int64:
				valueStack.AddItem(new Int64Value((long)value));
				return;
			case TypeCode.UInt64:
				valueStack.AddItem(new UInt64Value((ulong)value));
				return;
			case TypeCode.Single:
				valueStack.AddItem(new CompareOperand((float)value));
				return;
			case TypeCode.Double:
				valueStack.AddItem(new DoubleValue((double)value));
				return;
		}
		throw new InvalidCastException();
	}

	private void WriteElement()
	{
		short index = byteReader.ReadInt16();
		StackValue local = valueStack.GetItem(index);
		// Taking a nested view of a value that is already a reference is rejected.
		if (local.IsReference())
		{
			throw new ArgumentException();
		}
		valueStack.AddItem(new NestedValue(local));
	}

	private void WritePair()
	{
		short index = byteReader.ReadInt16();
		Type type = GetCachedType(valueStack.PopItem().AsInt32());
		StackValue target = valueStack.PopItem();
		StackValue value = valueStack.PopItem();
		// When the target slot is a reference, the converted value is wrapped together with that
		// target so it stays linked to it. Otherwise the slot is simply replaced.
		if (target.IsReference())
		{
			value = new PairValue(ConvertToType(value.GetBoxedValue(), type), target);
		}
		else
		{
			value = ConvertToType(value.GetBoxedValue(), type);
		}
		valueStack.SetItem(index, value);
	}

	private sealed partial class SignatureReader
	{
		private int position;
		private byte[] data;

		/// <summary>
		/// Decodes an ECMA-335 compressed unsigned integer. The top bits of the first byte choose
		/// the width: 0xxxxxxx is one byte, 10xxxxxx is two bytes big-endian, and 110xxxxx is four
		/// bytes. For example, 0x81 0x02 gives (0x01 &lt;&lt; 8) + 0x02 = 258 and advances position
		/// by 2. No bounds check is made beyond array indexing.
		/// </summary>
		public uint ReadCompressedUInt()
		{
			byte first = data[position];
			uint value;
			if ((first & 0x80) == 0)
			{
				value = (uint)(data[position] & 0x7F);
				position += 1;
			}
			else if ((first & 0x40) == 0)
			{
				value = (uint)(((data[position] & 0x3F) << 8) + data[position + 1]);
				position += 2;
			}
			else
			{
				value = (uint)(((data[position] & 0x1F) << 24) + (data[position + 1] << 16) + (data[position + 2] << 8) + data[position + 3]);
				position += 4;
			}
			return value;
		}

		public byte ReadByte()
		{
			return data[position++];
		}

		public SignatureReader(byte[] data)
		{
			this.data = data;
		}

		internal enum ElementType
		{
			Void = 1,
			UInt32 = 9,
			Int64 = 10,
			Class = 18,
			String = 14,
			UIntPtr = 25,
			MethodVariable = 30,
			Internal = 33,
			RequiredModifier = 31,
			Reserved23 = 23,
			Single = 12,
			Byte = 5,
			SingleDimArray = 29,
			ByRef = 16,
			Pointer = 15,
			Variable = 19,
			FunctionPointer = 27,
			ValueType = 17,
			UInt64 = 11,
			GenericInstance = 21,
			Object = 28,
			SByte = 4,
			Int16 = 6,
			IntPtr = 24,
			Boolean = 2,
			Pinned = 69,
			Double = 13,
			OptionalModifier = 32,
			Array = 20,
			Int32 = 8,
			TypedReference = 22,
			Char = 3,
			Reserved26 = 26,
			UInt16 = 7,
			End = 0,
		}
	}

	private sealed class MethodSignature
	{
		private Type[] typeArguments;
		private uint argumentCount;
		private Type elementType;
		private SignatureKind kind;

		public Type DeclaredType
		{
			get
			{
				return elementType;
			}
		}

		public void ReadSignature(byte[] signature, Module module)
		{
			SignatureReader reader = new SignatureReader(signature);
			kind = (SignatureKind)reader.ReadByte();
			// Bit 0x10 of the kind byte marks a generic signature. The generic parameter count
			// comes before the parameter count.
			if (((int)kind & 0x10) != 0)
			{
				argumentCount = reader.ReadCompressedUInt();
			}
			// The low nibble selects the signature shape. Method kinds carry a parameter count, a
			// return type and the parameters, kind 6 is a field with a single type, and kinds 7
			// and 10 carry only a list of types. Any other value raises the COMException.
			switch ((int)kind & 0x0F)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 8:
				case 9:
				case 11:
				{
					uint count = reader.ReadCompressedUInt();
					elementType = reader.ReadType(module);
					// The array is allocated after the return type is read because the return type
					// sits between the count and the parameters in the blob.
					typeArguments = new Type[(int)count];
					for (int i = 0; i < count; i++)
					{
						typeArguments[i] = reader.ReadType(module);
					}
					return;
				}
				case 6:
					elementType = reader.ReadType(module);
					return;
				case 7:
				case 10:
				{
					uint count = reader.ReadCompressedUInt();
					typeArguments = new Type[(int)count];
					for (int i = 0; i < count; i++)
					{
						typeArguments[i] = reader.ReadType(module);
					}
					return;
				}
			}
			throw new COMException(null, unchecked((int)0x80131239));
		}

		public bool IsComplexKind
		{
			get
			{
				// The result matches the method kinds handled in ReadSignature except kind 8.
				switch ((int)kind & 0x0F)
				{
					case 0:
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 9:
					case 11:
						return true;
					default:
						return false;
				}
			}
		}

		public CallingConvention CallConvention
		{
			get
			{
				switch ((int)kind & 0x0F)
				{
					case 1:
						return CallingConvention.Cdecl;
					case 2:
						return CallingConvention.StdCall;
					case 3:
						return CallingConvention.ThisCall;
					case 4:
						return CallingConvention.FastCall;
					default:
						// Kind 0 and any kind that is not a method fall back to Winapi.
						return CallingConvention.Winapi;
				}
			}
		}

		public Type[] GetTypeArguments()
		{
			return typeArguments;
		}
	}

	private sealed partial class ArgumentMarshaller : IDisposable
	{
		private List<GCHandle> pinnedHandles;

		/// <summary>
		/// Every handle must be freed, or the objects stay pinned and are never collected. The list
		/// is cleared so a second Dispose does not free the same handles again.
		/// </summary>
		public void Dispose()
		{
			foreach (GCHandle handle in pinnedHandles)
			{
				handle.Free();
			}
			pinnedHandles.Clear();
		}

		public IntPtr Pin(object value)
		{
			// The returned address stays valid only until Dispose frees the handle.
			GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
			pinnedHandles.Add(handle);
			return handle.AddrOfPinnedObject();
		}
	}

	private abstract partial class StackValue
	{
		public abstract void SetValue(object value);
		public abstract object GetBoxedValue();
		public abstract StackValue Copy();

		public virtual bool AsBoolean()
		{
			return Convert.ToBoolean(GetBoxedValue());
		}

		public virtual ComplexValue AsComplex()
		{
			throw new InvalidOperationException();
		}

		public virtual sbyte AsSByte()
		{
			object value = this.GetBoxedValue();
			return Convert.ToSByte(value);
		}

		public virtual ulong AsUInt64()
		{
			return Convert.ToUInt64(GetBoxedValue());
		}

		public virtual char AsChar()
		{
			object value = this.GetBoxedValue();
			return Convert.ToChar(value);
		}

		public virtual void SetFieldValue(FieldInfo field, object value)
		{
			object target = GetBoxedValue();
			field.SetValue(target, value);
		}

		public virtual byte AsByte()
		{
			return Convert.ToByte(this.GetBoxedValue());
		}

		public virtual uint AsUInt32()
		{
			object value = this.GetBoxedValue();
			return Convert.ToUInt32(value);
		}

		public virtual unsafe void* AsPointer()
		{
			throw new InvalidOperationException();
		}

		public virtual long AsInt64()
		{
			object value = this.GetBoxedValue();
			return Convert.ToInt64(value);
		}

		public virtual double AsDouble()
		{
			object value = GetBoxedValue();
			return Convert.ToDouble(value);
		}
	}
}
