/*
 * Thin static wrappers over Newtonsoft.Json that turn an object into JSON text, and turn JSON text
 * back into a typed object, a typed list, or an object shaped like an anonymous sample.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace IXRONO.Core.Utility
{
	public class JsonHelper
	{
		/// <summary>
		/// 序列化json
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public static string SerializeObject(object o)
		{
			return JsonConvert.SerializeObject(o);
		}

		/// <summary>
		/// 反序列化json
		/// </summary>
		/// <typeparam name="T">类型参数</typeparam>
		/// <param name="json">json数据</param>
		/// <returns></returns>
		public static T DeserializeJsonToObject<T>(string json) where T : class
		{
			JsonSerializer serializer = new JsonSerializer();
			StringReader sr = new StringReader(json);
			// A JSON null deserializes to null, and the as cast then returns null as well.
			object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
			return o as T;
		}


		/// <summary>
		/// 反序列化json为列表
		/// </summary>
		public static List<T> DeserializeJsonToList<T>(string json) where T : class
		{
			JsonSerializer serializer = new JsonSerializer();
			StringReader sr = new StringReader(json);
			// The text must hold a JSON array for this to produce a list.
			object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
			return o as List<T>;
		}

		/// <summary>
		/// 从一个Json串生成对象信息
		/// </summary>
		/// <param name="json">json</param>
		/// <param name="anonymousTypeObject">匿名对象类型</param>
		/// <returns></returns>
		public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
		{
			// The sample object is used only for its type; its values are ignored.
			return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
		}
	}
}
