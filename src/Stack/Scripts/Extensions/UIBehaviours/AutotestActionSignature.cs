/// <summary>
/// Holds an action key and a task name and formats them as task:action; task T with key A gives
/// T:A.
/// </summary>
public sealed class AutotestActionSignature
{
		private readonly string actionKey;
		private readonly string taskName;

		public AutotestActionSignature(string actionKey, string taskName)
		{
				this.actionKey = actionKey;
				this.taskName = taskName;
		}

		public string description()
		{
				return string.Format("{0}:{1}", taskName, actionKey);
		}
}
