namespace SqlUpdate
{
	/// <summary>
	/// Diff Result
	/// </summary>
	public enum DiffResult : int
	{
		/// <summary>
		/// Values start at zero and follow declaration order; reordering changes the stored
		/// numbers.
		/// </summary>
		NoScriptExited=0, //local file is not existed
		DevelopmentNotExisted, //both DB or both VSS missing, or L and P missing
		ProductionNotExisted, // only Production missing
		Confliction, //if development and production both changed. 
		Same, //nothing to update.
		CanUpdate //OK to update.
	
	}
}
