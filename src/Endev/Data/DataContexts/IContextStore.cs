namespace Endev.Data.DataContexts
{
	/// <summary>Holds the current data context for whatever scope the store covers.</summary>
	public interface IContextStore<T>
	{
		T Context { get; set; }
	}
}
