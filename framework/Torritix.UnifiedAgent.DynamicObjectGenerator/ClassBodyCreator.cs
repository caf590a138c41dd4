using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IClassBodyCreator
    {
        IConstructorCreator CreateConstructor();
    }

    public interface IConstructorCreator
    {
        IConstructorCreator PublicConstructor();

        IConstructorCreator HideBySignature();

        IConstructorCreator AddParameter(Type type, string name, ParameterAttributes attributes, object defaultValue);

        IMethodBodyCreator Produce();
    }

    public interface IMethodBodyCreator
    {
        IMethodCallCreator CallConstructor(Type type);

        IMethodBodyCreator ReturnFromMethod();

        IClassBodyCreator Produce();
    }

    public interface IMethodCallCreator
    {
        IMethodCallCreator PublicMethod();

        IMethodCallCreator InstanceMethod();

        IMethodCallCreator AddMethodParameterFromParameter(Type type, string name);

        IMethodCallCreator AddMethodParameterFromObject<T>(T value);

        IMethodBodyCreator Produce();
    }

    /// <summary>
    /// Builds the members of a type being emitted: a constructor whose body calls another constructor with its
    /// own parameters and constant values, then returns.
    /// </summary>
    public class ClassBodyCreator : IClassBodyCreator
    {
        private readonly TypeBuilder _typeBuilder;

        public ClassBodyCreator(TypeBuilder typeBuilder)
        {
            _typeBuilder = typeBuilder;
        }

        public IConstructorCreator CreateConstructor() => new ConstructorCreator(this, _typeBuilder);

        private sealed class ConstructorCreator : IConstructorCreator
        {
            private readonly ClassBodyCreator _owner;
            private readonly TypeBuilder _typeBuilder;
            private readonly List<(Type Type, string Name, ParameterAttributes Attributes, object Default)> _parameters = new();
            private MethodAttributes _attributes = MethodAttributes.SpecialName | MethodAttributes.RTSpecialName;

            public ConstructorCreator(ClassBodyCreator owner, TypeBuilder typeBuilder)
            {
                _owner = owner;
                _typeBuilder = typeBuilder;
            }

            public IConstructorCreator PublicConstructor()
            {
                _attributes |= MethodAttributes.Public;
                return this;
            }

            public IConstructorCreator HideBySignature()
            {
                _attributes |= MethodAttributes.HideBySig;
                return this;
            }

            public IConstructorCreator AddParameter(Type type, string name, ParameterAttributes attributes, object defaultValue)
            {
                _parameters.Add((type, name, attributes, defaultValue));
                return this;
            }

            public IMethodBodyCreator Produce()
            {
                ConstructorBuilder constructor = _typeBuilder.DefineConstructor(_attributes, CallingConventions.Standard, _parameters.Select(p => p.Type).ToArray());
                for (int i = 0; i < _parameters.Count; i++)
                {
                    ParameterBuilder parameter = constructor.DefineParameter(i + 1, _parameters[i].Attributes, _parameters[i].Name);
                    if (_parameters[i].Attributes.HasFlag(ParameterAttributes.HasDefault))
                    {
                        parameter.SetConstant(_parameters[i].Default);
                    }
                }

                return new MethodBodyCreator(_owner, constructor.GetILGenerator(), _parameters.Select(p => p.Name).ToList());
            }
        }

        private sealed class MethodBodyCreator : IMethodBodyCreator
        {
            private readonly ClassBodyCreator _owner;
            private readonly List<string> _parameterNames;

            public MethodBodyCreator(ClassBodyCreator owner, ILGenerator il, List<string> parameterNames)
            {
                _owner = owner;
                Il = il;
                _parameterNames = parameterNames;
            }

            public ILGenerator Il { get; }

            /// <summary>
            /// Argument index of a parameter of the method (0 is this).
            /// </summary>
            public short ArgumentOf(string name)
            {
                int index = _parameterNames.IndexOf(name);
                return index < 0 ? throw new ArgumentException($"No parameter {name}", nameof(name)) : (short)(index + 1);
            }

            public IMethodCallCreator CallConstructor(Type type) => new MethodCallCreator(this, type);

            public IMethodBodyCreator ReturnFromMethod()
            {
                Il.Emit(OpCodes.Ret);
                return this;
            }

            public IClassBodyCreator Produce() => _owner;
        }

        private sealed class MethodCallCreator : IMethodCallCreator
        {
            private readonly MethodBodyCreator _body;
            private readonly Type _type;
            private readonly List<(Type Type, Action<ILGenerator> Load)> _arguments = new();
            private BindingFlags _flags;

            public MethodCallCreator(MethodBodyCreator body, Type type)
            {
                _body = body;
                _type = type;
            }

            public IMethodCallCreator PublicMethod()
            {
                _flags |= BindingFlags.Public;
                return this;
            }

            public IMethodCallCreator InstanceMethod()
            {
                _flags |= BindingFlags.Instance;
                return this;
            }

            public IMethodCallCreator AddMethodParameterFromParameter(Type type, string name)
            {
                short argument = _body.ArgumentOf(name);
                _arguments.Add((type, il => il.Emit(OpCodes.Ldarg, argument)));
                return this;
            }

            public IMethodCallCreator AddMethodParameterFromObject<T>(T value)
            {
                _arguments.Add((typeof(T), il =>
                {
                    switch (value)
                    {
                        case null: il.Emit(OpCodes.Ldnull); break;
                        case string text: il.Emit(OpCodes.Ldstr, text); break;
                        case int number: il.Emit(OpCodes.Ldc_I4, number); break;
                        case bool flag: il.Emit(flag ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0); break;
                        default: throw new NotSupportedException($"A constant of {typeof(T)} can't be emitted");
                    }
                }));
                return this;
            }

            public IMethodBodyCreator Produce()
            {
                ConstructorInfo constructor = _type.GetConstructor(_flags, null, _arguments.Select(a => a.Type).ToArray(), null)
                    ?? throw new MissingMethodException(_type.FullName, ".ctor");
                _body.Il.Emit(OpCodes.Ldarg_0);
                _arguments.ForEach(a => a.Load(_body.Il));
                _body.Il.Emit(OpCodes.Call, constructor);
                return _body;
            }
        }
    }
}
