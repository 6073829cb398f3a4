namespace SqlUpdate
{
	/// <summary>
	/// IProcess is the base interface designed to implement
	/// the processes pattern
	/// </summary>
	public interface IProcess
	{
		/// <summary>
		/// The process to execute
		/// </summary>
		void Execute();
	}
}
