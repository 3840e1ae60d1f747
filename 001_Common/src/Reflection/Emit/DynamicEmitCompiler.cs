using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using Common.Utility;

namespace Common.Reflection.Emit
{
	/// <summary>
	/// Compiles expression trees into dynamic methods with meta-data locations that will persist throughout the life of the application (not Reflection.Emit.DynamicTypes).
	/// </summary>
	public static class DynamicEmitCompiler
	{
		#region DynamicMethodOwner class
		/// <summary>
		/// This class owns the dynamic methods created by the emitter. Dynamic types/methods carry with
		/// them a potential memory leak because meta-data locations are held for the life of the app domain
		/// In order to hold meta-data locations in the app domain, we simply need to create dynamic methods
		/// and have some non-garbae collected object reference them.
		/// </summary>
		private class DynamicMethodOwner
		{
			#region DynamicMethodOwner data members
			/// <summary>
			/// Maps a cast target type to the delegate built for it. Entries are only added or
			/// replaced, never removed, so every cached delegate and its dynamic method stay
			/// reachable for the life of the process.
			/// </summary>
			private Dictionary<Type, Object> mDynamicCastDict = new Dictionary<Type, object>();
			#endregion

			#region DynamicMethodOwner interface
			/// <summary>
			/// Returns null both when no delegate is cached for the type and when the cached one
			/// was built for a different TARGET_T, because "as" yields null on a mismatch. Either
			/// way the caller then builds a new delegate.
			/// </summary>
			public ParameterizedReturnDelegate<TARGET_T, Object> GetDynamicCast<TARGET_T>(Type pTargetType)
			{
				Object lReturnObject;

				// The dictionary is not thread-safe, so reads and writes share one lock on the
				// dictionary itself.
				lock (mDynamicCastDict)
				{
					lReturnObject = null;
					if (mDynamicCastDict.TryGetValue(pTargetType, out lReturnObject) == true)
					{
						return lReturnObject as ParameterizedReturnDelegate<TARGET_T, Object>;
					}
				}

				return null;
			}

			public void SetDynamicCast(Type pTargetType, Object pDel)
			{
				lock (mDynamicCastDict)
				{
					// Uses the indexer rather than Add. If two threads build a cast for the same
					// type at once, the later one simply replaces the earlier entry instead of
					// throwing.
					mDynamicCastDict[pTargetType] = pDel;
				}
			}
			#endregion
		}
		#endregion

		#region DynamicEmitCompiler static data members
		/// <summary>
		/// This is the single static owner, so the cast cache lives as long as the application
		/// domain.
		/// </summary>
		private static DynamicMethodOwner sDynamicMethodOwner = new DynamicMethodOwner();
		#endregion

		#region DynamicEmitCompiler public methods
		/// <summary>
		/// pOwnerType is the type the dynamic method is associated with. The final true skips JIT
		/// visibility checks, which lets non-public constructors be called.
		/// </summary>
		public static ParameterlessReturnDelegate<INST_T> CreateInstantiateObjectHandler<INST_T>(Type pOwnerType, ConstructorInfo pCtor)
		{
			//Start by creating a dynamic method that exists throughout
			//the life of the application...
			DynamicMethod lDynamicMethod = 
				new DynamicMethod(
					pCtor.DeclaringType.FullName + ".InstantiateObject()",
					MethodAttributes.Static | MethodAttributes.Public,
					CallingConventions.Standard,
					typeof(INST_T),
					null,
					pOwnerType,
					true);


			//Define IL code bound within the method...
			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();
			// Newobj with no preceding loads assumes a constructor with no parameters. A
			// constructor that takes arguments would produce invalid IL when the delegate is first
			// invoked.
			lGenerator.Emit(OpCodes.Newobj, pCtor);
			lGenerator.Emit(OpCodes.Ret);

			//Construct a delegate type used
			//to obtain properties from this instance...
			Type lDelType = typeof(ParameterlessReturnDelegate<>).MakeGenericType(typeof(INST_T));

			//Construct a delegate that will never
			//have its mem-ref removed...
			return (ParameterlessReturnDelegate<INST_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Looks for the parameterless instance constructor of any accessibility, and throws
		/// ArgumentException when the type has none.
		/// </summary>
		public static ParameterlessReturnDelegate<INST_T> CreateInstantiateObjectHandler<INST_T>(Type pOwnerType, Type pTypeToConstruct)
		{
			//Construct an empty or default constructor
			//for this type in order to add high amounts of robustness.
			ConstructorInfo lCtor = pTypeToConstruct.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (lCtor == null)
			{
				throw new ArgumentException(string.Format("The type {0} must declare an empty constructor (the constructor may be private, internal, protected, protected internal, or public).", pTypeToConstruct));
			}

			return CreateInstantiateObjectHandler<INST_T>(pOwnerType, lCtor);
		}

		/// <summary>
		/// Emits a paramerterized delegate handler that has the ability to get field information thoughout the application domains life.
		/// Also, the delegate handler ensures proper casting and boxing operations so that the PROP_T can be accurately obtained on an INST_T
		/// independent of underlying property type.
		/// </summary>
		/// <typeparam name="PROP_T">Represents the type of the property being handled.  When this property is part of a value-type, the PROP_T is boxed to ensure proper behavior.</typeparam>
		/// <typeparam name="INST_T">Represents the type of instance that is owner to the property.  When this type INST_T is value-type, the set handler will "unbox" the value-type by reference when operating.</typeparam>
		/// <param name="type">The meta-data location to store the DynamicGet method.</param>
		/// <param name="propertyInfo">The propertyInfo to handle setters upon.</param>
		/// <param name="pConvertMethod">Represents an optional static convert method that converts from the fields actual type into the type the getHandler expects to return.
		/// This pattern is useful for converting DateTime.Now into an Integer type in a fraction of time sharing the same usage pattern as DateTime.Now.ToOADate/DateTime.Now.ToFileTime.
		/// </param>
		/// <returns>A parameterized return delegate (PROP_T) INST_T.</returns>
		public static ParameterizedReturnDelegate<PROP_T, INST_T> CreateGetHandler<PROP_T, INST_T>(Type type, PropertyInfo propertyInfo, MethodInfo pConvertMethod)
		{
			// Passing true includes a non-public getter. A property with no getter returns null
			// here and fails on lGetMethod below.
			MethodInfo lGetMethod = propertyInfo.GetGetMethod(true);
		
			//Start by creating a dynamic method that exists throughout
			//the life of the application...
			DynamicMethod lDynamicMethod = CreateGetDynamicMethod(type, typeof(INST_T), typeof(PROP_T));

			//Define IL code bound within the method...
			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();
			lGenerator.Emit(OpCodes.Ldarg_0);
			// Virtual or abstract getters need Callvirt so overrides are dispatched. Non-virtual
			// ones use a plain Call.
			if (lGetMethod.IsAbstract == true || lGetMethod.IsVirtual == true)
			{
				lGenerator.Emit(OpCodes.Callvirt, lGetMethod);
			}
			else
			{
				lGenerator.Emit(OpCodes.Call, lGetMethod);
			}

			Type lValueType = propertyInfo.PropertyType;
			if (pConvertMethod != null)
			{
				ParameterInfo[] lC2PArr = pConvertMethod.GetParameters();
				if (lC2PArr.Length > 0)
				{
					// Boxes the getter result only when the converter takes Object and the getter
					// returns a value type.
					BoxIfNecessary(lGenerator, lC2PArr[0].ParameterType, lGetMethod.ReturnType);
				}
				lGenerator.Emit(OpCodes.Call, pConvertMethod);
				// After conversion the value is unboxed back to the property type when the
				// converter returned Object; otherwise it keeps the converter's return type.
				if (UnboxIfNecessary(lGenerator, propertyInfo.PropertyType, pConvertMethod.ReturnType) == false)
				{
					lValueType = pConvertMethod.ReturnType;
				}
			}

            // The dynamic method returns PROP_T, so a value-type value is boxed only when
            // PROP_T is Object. Any other mismatch between PROP_T and the value's type is not
            // converted here.
            BoxIfNecessary(lGenerator, typeof(PROP_T), lValueType);
            lGenerator.Emit(OpCodes.Ret);

			//Construct a delegate type used
			//to obtain properties from this instance...
			Type lDelType = typeof(ParameterizedReturnDelegate<,>).MakeGenericType(typeof(PROP_T), typeof(INST_T));

			//Construct a delegate that will never
			//have its mem-ref removed...
			return (ParameterizedReturnDelegate<PROP_T, INST_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Creates a high impact parameterized ParameterizedReturnDelegate to handle selection from a specific field.  The
		/// delegate itself is generic and could optionally handle both boxing and unboxing operations.  However due to
		/// native language handling of field casting the delegate is strongly typed against the passed in Field Type.
		/// </summary>
		/// <typeparam name="FIELD_T">Represents the type of the field being handled.  When this field is part of a value-type, the FIELD_T is boxed to ensure proper behavior.</typeparam>
		/// <typeparam name="INST_T">Represents the type of instance that is owner to the field.  When this type INST_T is a value-type or has a value-type ownership, 
		/// the delegate will "unbox" when operating to ensure the ParameterizedReturnDelegate remains valid without memory alteration.</typeparam>
		/// <param name="type">The meta-data location to store the DynamicGet method.</param>
		/// <param name="fieldInfo">The field to create the highly dynamic Get function upon.</param>
		/// <returns>A parameterized return delegate (FIELD_T) INST_T.</returns>
		/// <exception cref="ArgumentException">
		/// This operation can throw the followign argument exceptions:
		/// (1) FIELD_T must be assignable from the fieldInfo.FieldType or an argument exception is thrown.
		/// </exception>
		public static ParameterizedReturnDelegate<FIELD_T, INST_T> CreateGetHandler<FIELD_T, INST_T>(Type type, FieldInfo fieldInfo)
		{
			// FIELD_T must be able to hold the field's value, for example Object for an int field.
			// Otherwise the method throws before emitting any IL.
			if (typeof(FIELD_T).IsAssignableFrom(fieldInfo.FieldType) == false)
			{
				throw new ArgumentException(string.Format("Property {0} of type {1} must match the expected handler generic type {2}", fieldInfo.Name, fieldInfo.FieldType.AssemblyQualifiedName, typeof(FIELD_T).AssemblyQualifiedName));
			}

			// The dynamic method returns FIELD_T, so the field value is boxed below when FIELD_T
			// is Object.
			DynamicMethod lDynamicMethod = CreateGetDynamicMethod(type, typeof(INST_T), typeof(FIELD_T));

            //Define IL code bound within the method...
            ILGenerator lGenerator = lDynamicMethod.GetILGenerator();

            //Load the arguments 0 of field of type:INST_T onto the interpreter stack...
            lGenerator.Emit(OpCodes.Ldarg_0);

            //Load the field type onto the stack...
            lGenerator.Emit(OpCodes.Ldfld, fieldInfo);

            //Convert the fieldInfo.FieldType to be able to return it as a FIELD_T.
            //IE: if FIELD_T == System.Object, then box.
            //IE: if FIELD_T == ValueType (ValueTypeProtector<>), then box.
            BoxIfNecessary(lGenerator, typeof(FIELD_T), fieldInfo.FieldType);

            //This is a get method, return what we found...
            lGenerator.Emit(OpCodes.Ret);

			//Construct a delegate type used
			//to obtain properties from this instance...
			Type lDelType = typeof(ParameterizedReturnDelegate<,>).MakeGenericType(typeof(FIELD_T), typeof(INST_T));

			//Construct a delegate that will never
			//have its mem-ref removed...
			return (ParameterizedReturnDelegate<FIELD_T, INST_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Creates a high impact parameterized ParameterizedDelegate to handle mutation to a property.  The delegate itself is generic and could optionally handle both
		/// boxing and unboxing operations.  However do to native language handling of field casting the delegate is strongly typed against the passed in property type.
		/// </summary>
		/// <typeparam name="PROP_T">Represents the type of the property being handled.  When this property is part of a value-type, the PROP_T is boxed to ensure proper behavior.</typeparam>
		/// <typeparam name="INST_T">Represents the type of instance that is owner to the property.  When this type INST_T is a value-type or has a value-type ownership, 
		/// the set handler will "unbox" when operating to ensure the ParameterizedDelegate is valid and can alter the original instance that was passed in.</typeparam>
		/// <param name="type">The meta-data location to store the DynamicSet method.</param>
		/// <param name="propertyInfo">The property to create the highly dynamic Set function upon.</param>
		/// <param name="pConvertMethod">An optional method used to convert between PROP_T and the propertyInfo.PropertyType when they are not assignable to one another.</param>
		/// <returns>A parameterized delegate INST_T, PROP_T.</returns>
		public static ParameterizedDelegate<INST_T, PROP_T> CreateSetHandler<INST_T, PROP_T>(Type type, PropertyInfo propertyInfo, MethodInfo pConvertMethod)
		{
			// Passing true includes a non-public setter. A read-only property yields null here and
			// fails at setMethod below.
			MethodInfo setMethod = propertyInfo.GetSetMethod(true);

			//Start by creating a dynamic method that exists throughout
			//the life of the application...
			DynamicMethod lDynamicMethod = CreateSetDynamicMethod(type, typeof(INST_T), typeof(PROP_T));

			//Define IL code bound within the method...
			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();
			lGenerator.Emit(OpCodes.Ldarg_0);
			lGenerator.Emit(OpCodes.Ldarg_1);

			if (pConvertMethod != null)
			{
				ParameterInfo[] lC2PArr = pConvertMethod.GetParameters();
				if (lC2PArr.Length > 0)
				{
					// Boxes the incoming PROP_T only when the converter's first parameter is
					// Object and PROP_T is a value type.
					BoxIfNecessary(lGenerator, lC2PArr[0].ParameterType, typeof(PROP_T));
				}
				lGenerator.Emit(OpCodes.Call, pConvertMethod);
				UnboxIfNecessary(lGenerator, propertyInfo.PropertyType, pConvertMethod.ReturnType);
			}
			else
			{
				// Without a converter, an Object argument is unboxed to a value-type property.
				// Unbox_Any throws InvalidCastException at call time if the boxed type differs.
				UnboxIfNecessary(lGenerator, propertyInfo.PropertyType, typeof(PROP_T));
			}

			// Virtual or abstract setters need Callvirt so overrides are dispatched.
			if (setMethod.IsAbstract == true || setMethod.IsVirtual == true)
			{
				lGenerator.Emit(OpCodes.Callvirt, setMethod);
			}
			else
			{
				lGenerator.Emit(OpCodes.Call, setMethod);
			}

			lGenerator.Emit(OpCodes.Ret);

			//Construct a delegate type used
			//to obtain properties from this instance...
			Type lDelType = typeof(ParameterizedDelegate<,>).MakeGenericType(typeof(INST_T), typeof(PROP_T));

			//Construct a delegate that will never
			//have its mem-ref removed...
			return (ParameterizedDelegate<INST_T, PROP_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Creates a high impact parameterized ParameterizedDelegate to handle mutation to a field.  The delegate itself is generic and could optionally handle both
		/// boxing and unboxing operations.  However do to native language handling of field casting the delegate is strongly typed against the passed in field type.
		/// </summary>
		/// <typeparam name="INST_T">Represents the type of instance that is owner to the field.  When this type INST_T is a value-type or has a value-type ownership, 
		/// the delegate will "unbox" when operating to ensure the ParameterizedDelegate remains valid without memory alteration.</typeparam>
		/// <typeparam name="FIELD_T">Represents the type of the field being handled.  When this field is part of a value-type, the FIELD_T is boxed to ensure proper behavior.</typeparam>
		/// <param name="type">The meta-data location to store the DynamicSet method.</param>
		/// <param name="fieldInfo">The field to create the highly dynamic Set function upon.</param>
		/// <returns>A parameterized delegate INST_T, FIELD_T.</returns>
		/// <exception cref="ArgumentException">
		/// This operation can throw the followign argument exceptions:
		/// (1) fieldInfo.FieldType must be assignable from FIELD_T or an argument exception is thrown.
		/// </exception>
		public static ParameterizedDelegate<INST_T, FIELD_T> CreateSetHandler<INST_T, FIELD_T>(Type type, FieldInfo fieldInfo)
		{
			// This check runs in the opposite direction from the getter's: the field must accept a
			// FIELD_T value being stored into it.
			if (fieldInfo.FieldType.IsAssignableFrom(typeof(FIELD_T)) == false)
			{
				throw new ArgumentException(string.Format("Property {0} of type {1} must match the expected handler generic type {2}", fieldInfo.Name, fieldInfo.FieldType.AssemblyQualifiedName, typeof(FIELD_T).AssemblyQualifiedName));
			}

			//Start by creating a dynamic method that exists throughout
			//the life of the application...
			DynamicMethod lDynamicMethod = CreateSetDynamicMethod(type, typeof(INST_T), fieldInfo.FieldType);

            //Define IL code bound within the method...
            ILGenerator lGenerator = lDynamicMethod.GetILGenerator();

			//Load argument 0 of type:INST_T onto the interpreter stack...
			lGenerator.Emit(OpCodes.Ldarg_0);

			//Load argument 1 of type:FIELD_T onto the interpreter stack...
			lGenerator.Emit(OpCodes.Ldarg_1);
			
			//Convert the passed in FIELD_T into the fieldInfo.FieldType.
            //IE: if FIELD_T == System.Object, then unbox.
			//IE: if FIELD_T == ValueType (ValueTypeProtector<>), then unbox.
			UnboxIfNecessary(lGenerator, fieldInfo.FieldType, typeof(FIELD_T));

			//Set the fieldInfo.FieldType backing field to the value passed in..
			lGenerator.Emit(OpCodes.Stfld, fieldInfo);

			//Set operation return nothing, return...
			lGenerator.Emit(OpCodes.Ret);

			//Construct a delegate type used
			//to obtain properties from this instance...
			Type lDelType = typeof(ParameterizedDelegate<,>).MakeGenericType(typeof(INST_T), typeof(FIELD_T));

			//Construct a delegate that will never
			//have its mem-ref removed...
			return (ParameterizedDelegate<INST_T, FIELD_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Creates a new dynamic method that calls each handler in the list a single time...
		/// </summary>
		public static ParameterizedDelegate<P1_T, P2_T> CreateMultiCallHandler<P1_T, P2_T>(Type pType, ICollection<ParameterizedDelegate<P1_T, P2_T>> pHandlerCol)
		{
			// Uses the setter method shape: two parameters and a void return, matching
			// ParameterizedDelegate<P1_T, P2_T>.
			DynamicMethod lDynamicMethod = CreateSetDynamicMethod(pType, typeof(P1_T), typeof(P2_T));

			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();
			// Each handler's target method is called directly with the two arguments, in
			// collection order. The delegate's Target is never loaded, so this only holds for
			// static methods. An empty collection yields a method that just returns.
			foreach(ParameterizedDelegate<P1_T, P2_T> lItem in pHandlerCol)
			{
				lGenerator.Emit(OpCodes.Ldarg_0);
				lGenerator.Emit(OpCodes.Ldarg_1);
				lGenerator.Emit(OpCodes.Call, lItem.Method);
			}
			lGenerator.Emit(OpCodes.Ret);

			Type lDelType = typeof(ParameterizedDelegate<,>).MakeGenericType(typeof(P1_T), typeof(P2_T));
			return (ParameterizedDelegate<P1_T, P2_T>)lDynamicMethod.CreateDelegate(lDelType);
		}

		/// <summary>
		/// Creates a custom dynamic method for providing a custom convert type...
		/// </summary>
		public static DynamicMethod CreateCustomValueTypeConverter<PROP_T>(Type pType, Type pValueType, ParameterizedReturnDelegate<Object, Type, PROP_T> pCnvDel)
		{
			// The converter's signature is (Type, PROP_T) -> Object-compatible. The Type argument
			// is always pValueType, loaded as a token below.
			string lMethodName = pValueType.FullName + pType.FullName + ".CustomValueTypeConverter(" + typeof(PROP_T).FullName + ")";
			DynamicMethod lDynamicMethod = new DynamicMethod(lMethodName, pValueType, new Type[] {typeof(PROP_T)}, pType, true);

			//Create the method body...
			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();

			//Emit the type we want our method to return...
			lGenerator.Emit( OpCodes.Ldtoken, pValueType );

			//Get the method pointer...
			Type[] lMethodParams = {typeof(RuntimeTypeHandle)};
			// Type.GetTypeFromHandle turns the Ldtoken handle into the Type object the converter
			// expects as its first argument.
			MethodInfo lMethodInfo = typeof(Type).GetMethod("GetTypeFromHandle", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, lMethodParams, null);

			//Call the get type from handle method...
			lGenerator.Emit( OpCodes.Call, lMethodInfo );

			//Load the first parameter onto the stack...
			lGenerator.Emit(OpCodes.Ldarg_0);

			//Call Object m_Method(Type pCnvType, PROP_T pCnvVal)
			//Where:  the following parameters are passed into the dynamic method.
			//Type = pValueType
			//pCnvVal = 0th argument of dynamic method
			lGenerator.Emit(OpCodes.Call, pCnvDel.Method);

			//Re-checking the valuetype to reference type conversion
			//return pType object
			UnboxIfNecessary(lGenerator, pValueType, pCnvDel.Method.ReturnType);

			//Return the Object from this stack...
			lGenerator.Emit(OpCodes.Ret);


			// Returns the DynamicMethod itself rather than a delegate, so the caller chooses the
			// delegate type.
			return lDynamicMethod;
		}

		/// <summary>
		/// Dynamically emits a cast instance operation for a given type.  The cast is stored permanently in the method table and can never be removed or made garbage-collectable.
		/// </summary>
		public static ParameterizedReturnDelegate<TARGET_T, Object> DynamicCast<TARGET_T>(Type pCastTargetType)
		{
			//Start by looking up a previously created delegate...
			ParameterizedReturnDelegate<TARGET_T, Object> lDel = sDynamicMethodOwner.GetDynamicCast<TARGET_T>(pCastTargetType);
			// A cached cast for this target type is reused, so each type normally gets only one
			// dynamic method. A race may build two, and the last one stored wins.
			if (lDel != null)
			{
				return lDel;
			}

			//Create a dynamic method that will monopely make a cast to the pCastTarget type...
			DynamicMethod lDynamicMethod = new DynamicMethod(typeof(DynamicMethodOwner).FullName + ".DynamicCast(" + pCastTargetType.FullName + ")", typeof(TARGET_T), new Type[] { typeof(Object) }, typeof(DynamicMethodOwner), true);

			//Create a new cast operation...
			ILGenerator lGenerator = lDynamicMethod.GetILGenerator();

			lGenerator.Emit(OpCodes.Ldarg_0);
			// Isinst yields null instead of throwing when the object is not of the target type. A
			// value-type target would leave a boxed reference, not an unboxed value.
			lGenerator.Emit(OpCodes.Isinst, pCastTargetType);

			lGenerator.Emit(OpCodes.Ret);

			Type lDelType = typeof(ParameterizedReturnDelegate<,>).MakeGenericType(typeof(TARGET_T), typeof(Object));
			lDel = (ParameterizedReturnDelegate<TARGET_T, Object>)lDynamicMethod.CreateDelegate(lDelType);
			// Caches the new delegate, keyed only by target type, for later calls.
			sDynamicMethodOwner.SetDynamicCast(pCastTargetType, lDel);

			return lDel;
		}
		#endregion

		#region DynamicEmitCompiler private methods
		/// <summary>
		/// This is the only conversion performed: a value type boxed to Object. Returns true when a
		/// Box was emitted.
		/// </summary>
		private static bool BoxIfNecessary(ILGenerator pGenerator, Type pTargetType, Type pSourceValueType)
		{
			//(1) When the target type is a default object reference and 
			//the source type is a value type then we MUST BOX the output value...
			if (pTargetType.Equals(typeof(Object)) == true && pSourceValueType.IsValueType == true)
			{
				pGenerator.Emit(OpCodes.Box, pSourceValueType);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Mirror of BoxIfNecessary: unboxes Object to a value type only, and returns true when
		/// Unbox_Any was emitted.
		/// </summary>
		private static bool UnboxIfNecessary(ILGenerator pGenerator, Type pTargetValueType, Type pSourceType)
		{
			//(1) When the source type is a default object reference and 
			//the target type is a value type then we MUST UNBOX the input parameter...
			if (pSourceType.Equals(typeof(Object)) == true && pTargetValueType.IsValueType == true)
			{
				pGenerator.Emit(OpCodes.Unbox_Any, pTargetValueType);
				return true;
			}

			return false;
		}

		private static DynamicMethod CreateGetDynamicMethod(Type type, Type pInstanceType, Type pFieldType)
		{
			string lMethodName = pFieldType.FullName + " " + type.FullName + ".DynamicGet(" + pInstanceType.FullName + ")";
			// The owner type decides which type's private members the method may reach. The final
			// true skips visibility checks.
			return new DynamicMethod(lMethodName, pFieldType, new Type[] { pInstanceType }, type, true);
		}

		private static DynamicMethod CreateSetDynamicMethod(Type type, Type pInstanceType, Type pFieldType)
		{
			string lMethodName = "void " + type.FullName + ".DynamicSet(" + pInstanceType.FullName + ", " + pFieldType.FullName + ")";
            // Every setter and multi-call method shares this two-argument, void-returning shape.
            return new DynamicMethod(lMethodName, typeof(void), new Type[] { pInstanceType, pFieldType }, type, true);
		}
		#endregion
	}
}
