namespace SqlUpdate
{
	/// <summary>
	/// Script object types
	/// </summary>
	public enum ScriptObjectTypes : int
	{
		/// <summary>
		/// NotTyped is zero, the default for an unset field, and maps to the RulesDefaultsFncts
		/// folder.
		/// </summary>
		NotTyped=0,
		Table,
		StoredProcedure,
		View
	}
}
