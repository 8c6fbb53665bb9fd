using System;
using System.Reflection;

public partial class BytecodeDecoder
{
    private void ReadMethodCall()
    {
        MethodBase method = ResolveCachedMethod(reader.ReadInt32());
        // The instance is popped before any lookup, so the stack always loses one value, even when
        // the method is not virtual. A null instance makes GetType throw here.
        Type instanceType = valueStack.PopLast().GetRawValue().GetType();
        Type declaringType = method.DeclaringType;

        ParameterInfo[] parameters = method.GetParameters();
        Type[] parameterTypes = new Type[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            parameterTypes[i] = parameters[i].ParameterType;
        }

        // Walks from the runtime type of the popped instance up toward the declaring type, so a
        // virtual call binds to the most derived override. If no override is found, the resolved
        // method is kept unchanged.
        while (instanceType != null && instanceType != declaringType)
        {
            MethodInfo candidate = instanceType.GetMethod(method.Name,
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.ExactBinding,
                null, CallingConventions.Any, parameterTypes, null);
            // GetBaseDefinition guards against a same-named, same-signature method that hides the
            // target with new instead of overriding it; such a method must not be chosen.
            if (candidate != null && candidate.GetBaseDefinition() == method)
            {
                method = candidate;
                break;
            }
            instanceType = instanceType.BaseType;
        }

        valueStack.AddClone(new MethodBaseAccessor(method));
    }

    private void ReadOperands()
    {
        byte kind = reader.ReadByte();
        int first = reader.ReadInt32();
        int second = reader.ReadInt32();
        int third = reader.ReadInt32();
        int fourth = reader.ReadInt32();
        callContext.RegisterEntry(first, second, kind, third, fourth);
    }

    private void ReadArrayCreation()
    {
        StackValue index = valueStack.PopLast();
        Array array = valueStack.PopLast().GetRawValue() as Array;
        if (array == null)
        {
            throw new ArgumentException();
        }
        valueStack.AddClone(new ArrayElementAccessor(array, index.ToInt32()));
    }

    private void ReadTypedValues()
    {
        Type type = ResolveType(reader.ReadInt32());
        valueStack.AddClone(CreateStackValue(valueStack.PopLast().GetRawValue(), type));
    }

    private void ReadFieldAccess()
    {
        FieldInfo field = ResolveFieldCached(reader.ReadInt32());
        StackValue target = valueStack.PopLast();
        valueStack.AddClone(new FieldNode(field, target));
    }

    private void ReadTypeCheckedValue()
    {
        Type type = ResolveType(reader.ReadInt32());
        StackValue value = valueStack.PopLast();
        if (!IsValueAssignable(value.GetRawValue(), type))
        {
            throw new InvalidCastException();
        }
        valueStack.AddClone(value);
    }

    private void ReadThrow()
    {
        Exception exception = valueStack.PopLast().GetRawValue() as Exception;
        // Only an Exception instance may be thrown. Any other value, including null, raises
        // ArgumentException instead.
        if (exception == null)
        {
            throw new ArgumentException();
        }
        throw exception;
    }

    private void ReadWrappedValue()
    {
        valueStack.AddClone(new VolatileValue(valueStack.PopLast()));
    }

    private void ReadBinaryOperation()
    {
        // The right operand is on top of the stack, so it is popped first; swapping the order
        // would reverse the subtraction.
        StackValue right = valueStack.PopLast();
        StackValue left = valueStack.PopLast();
        byte flags = reader.ReadByte();
        // Bit 0 and bit 5 of the flag byte are passed through unchanged to the typed operation.
        bool secondFlag = (flags & 32) != 0;
        bool firstFlag = (flags & 1) != 0;

        switch (GetCommonTypeCode(left, right))
        {
            case TypeCode.Int32:
                valueStack.AddClone(Int32Value.Subtract(left, right, firstFlag, secondFlag));
                return;
            case TypeCode.Int64:
                valueStack.AddClone(LongValue.Subtract(left, right, firstFlag, secondFlag));
                return;
            case TypeCode.Single:
                valueStack.AddClone(FloatValue.Subtract(left, right, firstFlag, secondFlag));
                return;
            case TypeCode.Double:
                valueStack.AddClone(DoubleValue.Subtract(left, right, firstFlag, secondFlag));
                return;
            case TypeCode.UInt32:
            // Unsigned operands go through pointer offset arithmetic rather than plain
            // subtraction.
            case TypeCode.UInt64:
                valueStack.AddClone(PointerValue.OffsetPointer(left, right, firstFlag, secondFlag));
                return;
            default:
                throw new InvalidOperationException();
        }
    }

    private void ReadNullableValues()
    {
        Type type = ResolveType(reader.ReadInt32());
        StackValue value = valueStack.PopLast();
        if (!IsValueAssignable(value.GetRawValue(), type))
        {
            // On a failed check the value is replaced rather than an exception being thrown, which
            // is what sets this path apart from ReadTypeCheckedValue.
            value = new ExceptionValue(null);
        }
        valueStack.AddClone(value);
    }

    private Type ResolveType(int token)
    {
        // The pool is shared, so the lookup and insert stay in one lock. Without it, two threads
        // could both miss and the second Add would throw on a duplicate key.
        lock (constantPool)
        {
            object cached;
            if (constantPool.TryGetValue(token, out cached))
            {
                return (Type)cached;
            }
            Type type = module.ResolveType(token);
            constantPool.Add(token, type);
            return type;
        }
    }

    private void ReadLocalLoad()
    {
        short index = reader.ReadInt16();
        // The copy is pushed rather than the slot itself, so later changes to the pushed value do
        // not alter the stored local.
        StackValue value = valueStack.GetAt(index);
        valueStack.AddClone(value.Copy());
    }

    private MemberDescriptor ResolveSignature(int token)
    {
        lock (constantPool)
        {
            // Sets bit 30 so that signature entries share the constant pool with type tokens
            // without colliding. For example, token 0x11000005 is cached under 0x51000005.
            int key = token | 1073741824;
            object cached;
            if (constantPool.TryGetValue(key, out cached))
            {
                return (MemberDescriptor)cached;
            }
            byte[] signature = module.ResolveSignature(token);
            MemberDescriptor descriptor = new MemberDescriptor();
            descriptor.ParseSignature(signature, module);
            constantPool.Add(key, descriptor);
            return descriptor;
        }
    }

    private bool IsValueAssignable(object value, Type type)
    {
        // A null value counts as assignable to any type, so type checks let null through.
        // ReadPrimitive rejects null for a non-nullable value type on its own.
        if (value == null)
        {
            return true;
        }
        Type valueType = value.GetType();
        if (valueType == type)
        {
            return true;
        }
        return type.IsAssignableFrom(valueType);
    }

    private void ReadConversion()
    {
        // The shift amount sits above the value, so it is popped first. Only Int32 and Int64
        // values can be shifted; any other type throws.
        StackValue shift = valueStack.PopLast();
        StackValue value = valueStack.PopLast();
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            valueStack.AddClone(Int32Value.ShiftLeft(value, shift));
            return;
        }
        if (typeCode == TypeCode.Int64)
        {
            valueStack.AddClone(LongValue.ShiftLeft(value, shift));
            return;
        }
        throw new InvalidOperationException();
    }

    private void ReadPrimitive()
    {
        Type type = ResolveType(reader.ReadInt32());
        object value = valueStack.PopLast().GetRawValue();
        // Null unboxes only to a Nullable<T> or a reference type; a Nullable<T> takes a boxed T.
        Type nullableOf = Nullable.GetUnderlyingType(type);
        if (value == null && type.IsValueType && nullableOf == null)
        {
            throw new NullReferenceException();
        }

        // For a value type the runtime type must match exactly, with no widening, before it is
        // passed to CreateStackValue. A reference type takes any value assignable to it, as a cast does.
        if (type.IsValueType || IsValueAssignable(value, type))
        {
            if (type.IsValueType && value != null && (nullableOf ?? type) != value.GetType())
            {
                throw new InvalidCastException();
            }
            valueStack.AddClone(CreateStackValue(value, type));
            return;
        }

        // Only a reference target type that the value is not assignable to reaches this switch. A
        // primitive type code therefore only matches when the cast value is itself of that boxed
        // primitive type; otherwise the unboxing cast throws InvalidCastException.
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean:
                valueStack.AddClone(new BoolNode((bool)value));
                return;
            case TypeCode.Char:
                valueStack.AddClone(new CharNode((char)value));
                return;
            case TypeCode.SByte:
                valueStack.AddClone(new SByteNode((sbyte)value));
                return;
            case TypeCode.Byte:
                valueStack.AddClone(new ByteNode((byte)value));
                return;
            case TypeCode.Int16:
                valueStack.AddClone(new Int16Node((short)value));
                return;
            case TypeCode.UInt16:
                valueStack.AddClone(new UInt16Node((ushort)value));
                return;
            case TypeCode.Int32:
                valueStack.AddClone(new Int32Value((int)value));
                return;
            case TypeCode.UInt32:
                valueStack.AddClone(new UInt32Value((uint)value));
                return;
            case TypeCode.Int64:
                valueStack.AddClone(new LongValue((long)value));
                return;
            case TypeCode.UInt64:
                valueStack.AddClone(new UInt64Value((ulong)value));
                return;
            case TypeCode.Single:
                valueStack.AddClone(new FloatValue((float)value));
                return;
            case TypeCode.Double:
                valueStack.AddClone(new DoubleValue((double)value));
                return;
            default:
                throw new InvalidCastException();
        }
    }
}
