/*
 * Stores serializable objects in PlayerPrefs under string keys. Save binary-serializes an object,
 * Base64-encodes it and encrypts that text, and Load undoes these steps in reverse.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

namespace ObveZa.Basic.Data
{
	public static class Serialize
	{
		public enum Key
		{
			SaveData,
		}
		
		/// <summary>
		/// ディスク保存
		/// </summary>
		public static void Commit()
		{
			PlayerPrefs.Flush();
		}

		public static void Save<T>(string key, T serializableObject)
		{
			// A null object is only logged, so any earlier value under the key stays unchanged.
			if (serializableObject == null)
			{
				Debug.Log("serializableObjectが設定されていません。");
				return;
			}
			//メモリー上にバイナリー形式で保存するためのstream
			var memoryStream = new MemoryStream();
			var binaryFormatter = new BinaryFormatter();
			
			//BinaryFormatterでmemoryStreamにシリアライズする
			binaryFormatter.Serialize(memoryStream, serializableObject);
			
			//mamoryStreamのデータをbyte配列に変換して、保存用のkeyと一緒に保存
			var toBinary  = Convert.ToBase64String(memoryStream.ToArray());

			// The Base64 text is what gets encrypted, so Load must decrypt before decoding.
			toBinary = Security.EncryptString(toBinary);
			
			PlayerPrefs.SetString(key, toBinary);
		}
		
		public static T Load<T>(string key)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				// A missing key returns default(T), which is null for reference types.
				return default(T);
			}
			string toBinary     = PlayerPrefs.GetString(key);
			toBinary = Security.DecryptString(toBinary);

			//読み込み用のmemoryStream
			var memoryStream    = new MemoryStream(Convert.FromBase64String(toBinary));
			var binaryFormatter = new BinaryFormatter();
			var result = binaryFormatter.Deserialize(memoryStream);

			// The cast throws if the stored object is not a T.
			return (T)result;
		}
	}
}
