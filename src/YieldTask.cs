/*
 * Lets a coroutine yield on a Task, resuming once it completes, faults or is cancelled.
 */
using System.Threading.Tasks;
using UnityEngine;

public class YieldTask : CustomYieldInstruction {
	public YieldTask(Task task) {
		Task = task;
	}

	public override bool keepWaiting => !Task.IsCompleted;

	public Task Task { get; }
}
