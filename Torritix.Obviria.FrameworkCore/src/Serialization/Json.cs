using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Torritix.Obviria.FrameworkCore.ObjectExtension;

namespace Torritix.Obviria.FrameworkCore.Serialization
{
	/// <summary>
	/// Helper class to serialize and deserialize Json Text files using the <see cref="DataContractJsonSerializer"/>
	/// </summary>
	public static class Json
	{
		#region Serialization

		/// <summary>
		/// Serializes an object to a Json String. Example: strMyJsonString = Json.Serialize&lt;MyObject&gt;(myObj);
		/// </summary>
		/// <typeparam name="T">The type of the input object</typeparam>
		/// <param name="input">The actual object to be serialized to JSON.</param>
		/// <returns>The Json representation of the serialized object.</returns>
		public static string Serialize<T>(object input)
		{
			// T only selects the data contract, and input is not checked against it.
			return Serialize(typeof(T), input);
		}

		/// <summary>
		/// Serializes an object to a Json String. Example: strMyJsonString = Json.Serialize(typeof(MyObject), myObj);
		/// </summary>
		/// <param name="type">The type of the input object</param>
		/// <param name="input">The actual object to be serialized to JSON.</param>
		/// <returns>The Json representation of the serialized object.</returns>
		public static string Serialize(Type type, object input)
		{
			using (var ms = new MemoryStream())
			{
				// A new serializer is built on every call. Only the contract of type and the types
				// it declares are known to it.
				var       serializer = new DataContractJsonSerializer(type);
				serializer.WriteObject(ms, input);
				ms.Flush();

				return ms.AsString();
			}
		}

		#endregion

		#region Deserialization

		/// <summary>
		/// Deserializes a Json String into an object of Type T. Example: MyObject myObj = Json.Deserialize&lt;MyObject&gt;(strMyJson)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json"></param>
		/// <returns></returns>
		public static T Deserialize<T>(String json)
		{
			// The cast throws InvalidCastException when the result is not a T. When T is a value
			// type, a null result throws NullReferenceException.
			return (T)Deserialize(typeof(T), json);
		}

		/// <summary>
		/// Deserializes a Json String into an object of Type type. Example: MyObject myObj = Json.Deserialize(typeof(MyObject), strMyJson)
		/// </summary>
		/// <param name="type"></param>
		/// <param name="json"></param>
		/// <returns></returns>
		public static Object Deserialize(Type type, String json)
		{
			// The stream is disposed once ReadObject returns, so the result does not depend on it.
			using (var textReader = json.AsStream())
			{
				var serializer = new DataContractJsonSerializer(type);
				return serializer.ReadObject(textReader);
			}
		}

		#endregion
	}
}
