/*
 * Reads and writes a field or property of an object through two delegates, getter and setter,
 * which each subclass fills in its constructor. The IL variants compile small dynamic methods that
 * cast or unbox the target and box the result; the reflection variants wrap FieldInfo and
 * PropertyInfo calls. Create tries the IL variant first and falls back to reflection if building
 * it throws, returning null for other member kinds.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Jalledex
{
    public abstract class MemberAccessor
    {
        public sealed class FieldMember : MemberAccessor
        {
            private FieldInfo fieldInfo;

            public FieldMember(FieldInfo fieldInfo)
            {
                this.fieldInfo = fieldInfo;
                // Each call goes through reflection; this variant is used only when the IL build
                // fails.
                getter = container => fieldInfo.GetValue(container);
                setter = (container, value) => fieldInfo.SetValue(container, value);
            }

            public override Type MemberType
            {
                get
                {
                    return fieldInfo.FieldType;
                }
            }

            public override MemberInfo MemberInfo
            {
                get
                {
                    return fieldInfo;
                }
            }
        }

        public sealed class PropertyMember : MemberAccessor
        {
            private PropertyInfo propertyInfo;

            public PropertyMember(PropertyInfo propertyInfo)
            {
                this.propertyInfo = propertyInfo;
                // Passing null as the index suits non-indexed properties only.
                getter = container => propertyInfo.GetValue(container, null);
                setter = (container, value) => propertyInfo.SetValue(container, value, null);
            }

            public override Type MemberType
            {
                get
                {
                    return propertyInfo.PropertyType;
                }
            }

            public override MemberInfo MemberInfo
            {
                get
                {
                    return propertyInfo;
                }
            }
        }

        //IL
        public sealed class FieldMemberAccessor : MemberAccessor
        {
            private FieldInfo fieldInfo;

            public FieldMemberAccessor(FieldInfo fieldInfo)
            {
                this.fieldInfo = fieldInfo;
                InitializeGetter(fieldInfo);
                InitializeSetter(fieldInfo);
            }

            public override Type MemberType
            {
                get
                {
                    return fieldInfo.FieldType;
                }
            }

            public override MemberInfo MemberInfo
            {
                get
                {
                    return fieldInfo;
                }
            }

            private void InitializeGetter(FieldInfo fieldInfo)
            {
                // Attaching the method to the field's module with skipVisibility true lets it read
                // private fields.
                var method = new DynamicMethod(
                    fieldInfo.ReflectedType.FullName + ".get_" + fieldInfo.Name,
                    typeof(object),
                    new Type[] { typeof(object) },
                    fieldInfo.Module,
                    true);
                var generator = method.GetILGenerator();
                generator.Emit(OpCodes.Ldarg_0);
                // For a struct the argument is a boxed copy; Unbox gives a pointer into the box
                // for Ldfld to read through.
                if (fieldInfo.DeclaringType.IsValueType)
                {
                    generator.Emit(OpCodes.Unbox, fieldInfo.DeclaringType);
                }

                generator.Emit(OpCodes.Ldfld, fieldInfo);
                if (fieldInfo.FieldType.IsValueType)
                {
                    // A value-type field is boxed so the result fits the object return type.
                    generator.Emit(OpCodes.Box, fieldInfo.FieldType);
                } 
                generator.Emit(OpCodes.Ret);
                this.getter = (Func<object, object>)method.CreateDelegate(typeof(Func<object, object>));
            }

            private void InitializeSetter(FieldInfo fieldInfo)
            {
                var method = new DynamicMethod(
                    fieldInfo.ReflectedType.FullName + ".set_" + fieldInfo.Name,
                    typeof(void),
                    new Type[] { typeof(object), typeof(object) },
                    fieldInfo.Module,
                    true);
                var generator = method.GetILGenerator();
                generator.Emit(OpCodes.Ldarg_0);
                // For a struct target, Unbox points into the box that was passed in, so the write
                // changes that boxed copy, and the caller has to keep and use that box to see the
                // change.
                EmitTypeConversion(generator, fieldInfo.DeclaringType);
                generator.Emit(OpCodes.Ldarg_1);
                if (fieldInfo.FieldType.IsValueType)
                {
                    // Unbox_Any throws on a null or wrongly typed value; Castclass lets null
                    // through and throws on a wrong type.
                    generator.Emit(OpCodes.Unbox_Any, fieldInfo.FieldType);
                }
                else
                {
                    generator.Emit(OpCodes.Castclass, fieldInfo.FieldType);
                }

                generator.Emit(OpCodes.Stfld, fieldInfo);
                generator.Emit(OpCodes.Ret);
                this.setter = (Action<object, object>)method.CreateDelegate(typeof(Action<object, object>));
            }
        }

        public sealed class PropertyMemberAccessor : MemberAccessor
        {
            private PropertyInfo propertyInfo;

            public PropertyMemberAccessor(PropertyInfo propertyInfo)
            {
                this.propertyInfo = propertyInfo;
                InitializeGetter(propertyInfo);
                InitializeSetter(propertyInfo);
            }

            public override Type MemberType
            {
                get
                {
                    return propertyInfo.PropertyType;
                }
            }

            public override MemberInfo MemberInfo
            {
                get
                {
                    return propertyInfo;
                }
            }

            private void InitializeGetter(PropertyInfo propertyInfo)
            {
                // The name differs from the field getter's, so a field and a property accessor are
                // not confused when debugging.
                var method = new DynamicMethod(
                    propertyInfo.ReflectedType.FullName + ".get_property_" + propertyInfo.Name,
                    typeof(object),
                    new Type[] { typeof(object) },
                    propertyInfo.Module,
                    true);

                var generator = method.GetILGenerator();
                generator.DeclareLocal(typeof(object));
                generator.Emit(OpCodes.Ldarg_0);
                EmitTypeConversion(generator, propertyInfo.DeclaringType);

                // GetGetMethod returns only a public getter; with none, emitting throws and Create
                // falls back to PropertyMember.
                generator.EmitCall(OpCodes.Callvirt, propertyInfo.GetGetMethod(), null);
                if (propertyInfo.PropertyType.IsValueType)
                {
                    // Value-type results are boxed to fit the object return type.
                    generator.Emit(OpCodes.Box, propertyInfo.PropertyType);
                }
                 generator.Emit(OpCodes.Ret);
                this.getter = (Func<object, object>)method.CreateDelegate(typeof(Func<object, object>));
            }

            private void InitializeSetter(PropertyInfo propertyInfo)
            {
                var method = new DynamicMethod(
                    propertyInfo.ReflectedType.FullName + ".set_property_" + propertyInfo.Name,
                    typeof(void),
                    new Type[] { typeof(object), typeof(object) },
                    propertyInfo.Module,
                    true);
                var generator = method.GetILGenerator();
                generator.Emit(OpCodes.Ldarg_0);
                EmitTypeConversion(generator, propertyInfo.DeclaringType);

                generator.Emit(OpCodes.Ldarg_1);
                // The setter takes the value itself, so a value type is unboxed to its value, not
                // to its address.
                generator.Emit(propertyInfo.PropertyType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, propertyInfo.PropertyType);

                // A property without a public setter fails here in the same way and gets the
                // reflection accessor.
                generator.EmitCall(OpCodes.Callvirt, propertyInfo.GetSetMethod(), null);

                generator.Emit(OpCodes.Ret);
                this.setter = (Action<object, object>)method.CreateDelegate(typeof(Action<object, object>));
            }
        }

        #region Static

        /// <summary>
        /// Any exception while building the IL accessor, including an IL build that is not
        /// supported at runtime, switches to the reflection accessor for the same member.
        /// </summary>
        public static MemberAccessor Create(MemberInfo memberInfo)
        {
            try
            {
                if (memberInfo.MemberType == MemberTypes.Field) return new FieldMemberAccessor((FieldInfo)memberInfo);
                else if (memberInfo.MemberType == MemberTypes.Property) return new PropertyMemberAccessor((PropertyInfo)memberInfo);
                // Other member kinds land in the catch, match neither branch there, and end with
                // null.
                throw new NotSupportedException(memberInfo.MemberType.ToString());
            }
            catch (Exception)
            {
                if (memberInfo.MemberType == MemberTypes.Field) return new FieldMember((FieldInfo)memberInfo);
                else if (memberInfo.MemberType == MemberTypes.Property) return new PropertyMember((PropertyInfo)memberInfo);
            }
            return null;
        }

        #endregion Static

        private static int accessorNumber = 0;

        private Func<object, object> getter;
        private Action<object, object> setter;

        public abstract Type MemberType { get; }
        public abstract MemberInfo MemberInfo { get; }


        public object GetValue(object obj)
        {
            // A wrong target type throws InvalidCastException from the cast emitted for the IL
            // variants.
            return getter(obj);
        }

        public void SetValue(object obj, object value)
        {
            setter(obj, value);
        }
        /// <summary>
        /// Casts or unboxes the object on the stack to the declaring type, so later IL can use it
        /// as that type; a wrong object throws.
        /// </summary>
        private static void EmitTypeConversion(ILGenerator generator, Type declaringType)
        {
            if (declaringType.IsValueType)
            {
                generator.Emit(OpCodes.Unbox, declaringType);
            }
            else
            {
                generator.Emit(OpCodes.Castclass, declaringType);
            }
        }
    }
}
