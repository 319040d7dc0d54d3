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
			string json = JsonConvert.SerializeObject(o);
			return json;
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
			object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
			T t = o as T;
			return t;
		}


		/// <summary>
		/// 反序列化json为列表
		/// </summary>
		public static List<T> DeserializeJsonToList<T>(string json) where T : class
		{
			JsonSerializer serializer = new JsonSerializer();
			StringReader sr = new StringReader(json);
			object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
			List<T> list = o as List<T>;
			return list;
		}

		/// <summary>
		/// 从一个Json串生成对象信息
		/// </summary>
		/// <param name="json">json</param>
		/// <param name="anonymousTypeObject">匿名对象类型</param>
		/// <returns></returns>
		public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
		{
			T t = JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
			return t;
		}
	}
}
