/*
 * Holds a target object, a method name and an optional string argument, and sends the message by
 * name to the target's scripts. Call does the same as Send.
 */
using UnityEngine;

// 呼び出し先のオブジェクトのスクリプトへ、メソッド名でメッセージを送る
[System.Serializable]
public class CallMethod
{
	public GameObject target;
	public string method;
	// 空ならメソッドを引数なしで呼ぶ
	public string parameter;

	public CallMethod(GameObject target, string method, string parameter)
	{
		this.target = target;
		this.method = method;
		this.parameter = parameter;
	}

	public void Send()
	{
		if(string.IsNullOrEmpty(parameter))
		{
			target.SendMessage(method);
		}
		else
		{
			target.SendMessage(method, parameter);
		}
	}

	public void Call()
	{
		Send();
	}
}
