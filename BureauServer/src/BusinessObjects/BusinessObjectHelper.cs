/*
 * Works out, by reflection and unique ids, how two business objects or two lists of them differ.
 * CompareLists pairs items by GetUniqueId, calls Compare on each pair, and writes IsNew,
 * IsBusinessObjectModified and OriginalBusinessObject onto the updated objects it returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BureauServer.BusinessObjects;

namespace BureauServer.BusinessObjects
{
	public class BusinessObjectHelper
	{
		/// <summary>
		/// True when each compared public property of the first object's runtime type has an equal
		/// value on the second. Null equals only null, and other values use their own Equals.
		/// </summary>
		public static bool Compare<T>(T businessObject1, T businessObject2) where T : BusinessObject
		{
			try
			{
				PropertyInfo[] properties1 = businessObject1.GetType().GetProperties();
				foreach (PropertyInfo p1 in properties1)
				{
					// Arrays, generic types, properties typed exactly as BusinessObject, and
					// IsEmpty are skipped, so child collections never make two objects differ.
					if (!p1.PropertyType.IsArray && !p1.PropertyType.IsGenericType && !p1.PropertyType.Equals(typeof(BusinessObject)) && (!p1.Name.Equals("IsEmpty")))
					{
						PropertyInfo p2 = businessObject2.GetType().GetProperty(p1.Name);
						object businessObject1Value = p1.GetValue(businessObject1, null);
						object businessObject2Value;
						try
						{
							// If the second object's type lacks the property, p2 is null and this
							// throws; the catch makes the value null.
							businessObject2Value = p2.GetValue(businessObject2, null);
						}
						catch
						{
							businessObject2Value = null;
						}
						if ((businessObject1Value != null && businessObject2Value == null) || (businessObject1Value == null && businessObject2Value != null) || (businessObject1Value != null && businessObject2Value != null && !businessObject1Value.Equals(businessObject2Value)))
						{
							return false;
						}
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				Util.Diagnostics.Trace.ExceptionWrite("Error in Compare<T>.", exception);
				throw exception;
			}
		}

		/// <summary>
		/// The out lists stay null only when both inputs are null. A null original list makes every
		/// updated item new, and a null updated list puts every original in the deleted list.
		/// </summary>
		public static void CompareLists<T>(List<T> originalBusinessObjects, List<T> updatedBusinessObjects, out List<T> newOrUpdatedBusinessObjects, out List<T> deletedBusinessObjects) where T : BusinessObject
		{
			newOrUpdatedBusinessObjects = null;
			deletedBusinessObjects = null;
			if (originalBusinessObjects == null && updatedBusinessObjects == null)
			{
				return;
			}
			else if (originalBusinessObjects == null && updatedBusinessObjects != null)
			{
				newOrUpdatedBusinessObjects = updatedBusinessObjects;
				foreach (T businessObject in updatedBusinessObjects)
				{
					businessObject.IsNew = true;
				}
				deletedBusinessObjects = new List<T>();
			}
			else if (originalBusinessObjects != null && updatedBusinessObjects == null)
			{
				newOrUpdatedBusinessObjects = new List<T>();
				deletedBusinessObjects = originalBusinessObjects;
			}
			else if (originalBusinessObjects != null && updatedBusinessObjects != null)
			{
				newOrUpdatedBusinessObjects = new List<T>();
				deletedBusinessObjects = new List<T>();
				// Example: original {A, B} and updated {B', C} give deleted {A} and new {C}, and
				// B' is added only if Compare finds it changed.
				foreach (T originalBusinessObject in originalBusinessObjects)
				{
					bool found = false;
					foreach (T updatedBusinessObject in updatedBusinessObjects)
					{
						if (originalBusinessObject.GetUniqueId().Equals(updatedBusinessObject.GetUniqueId()))
						{
							found = true;
							break;
						}
					}
					if (!found) deletedBusinessObjects.Add(originalBusinessObject);
				}
				foreach (T updatedBusinessObject in updatedBusinessObjects)
				{
					bool found = false;
					foreach (T originalBusinessObject in originalBusinessObjects)
					{
						if (originalBusinessObject.GetUniqueId().Equals(updatedBusinessObject.GetUniqueId()))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						updatedBusinessObject.IsNew = true;
						newOrUpdatedBusinessObjects.Add(updatedBusinessObject);
					}
				}
				// Changed matches carry their original and follow all new items in the output
				// list.
				foreach (T updatedBusinessObject in updatedBusinessObjects)
				{
					// ReSharper disable once LoopCanBePartlyConvertedToQuery
					foreach (T originalBusinessObject in originalBusinessObjects)
					{
						if (originalBusinessObject.GetUniqueId().Equals(updatedBusinessObject.GetUniqueId()))
						{
							if (!Compare(originalBusinessObject, updatedBusinessObject))
							{
								updatedBusinessObject.OriginalBusinessObject = originalBusinessObject;
								updatedBusinessObject.IsBusinessObjectModified = true;
								updatedBusinessObject.IsNew = false;
								newOrUpdatedBusinessObjects.Add(updatedBusinessObject);
							}
							break;
						}
					}
				}
			}
		}
	}
}
