/*
 * Inspector-editable data pairing an HTTP code with a message and handling flags.
 */
using UnityEngine;

[System.Serializable]
public class HttpResponseCode {

	public long code;
	public bool isSuccess;
	public string message;
	[Space(10)] public bool shouldWarn;
	[Space(10)] public bool canQuit;
	public bool canRetry;
}
