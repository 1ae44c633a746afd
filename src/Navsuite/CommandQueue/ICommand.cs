namespace Torrimex.Navsuite.CommandQueue
{
	/// <summary>
	/// Commandable interface defines what kind of objects can be put in a queue.
	/// It should be generic, but I don't know any way for an interface to create
	/// its objects from existing objects. This would be required for CommandWithResult class.
	/// </summary>
	public interface ICommand
	{
		/// <summary>
		/// Command to execute given a parameter. This is ICommand, not TSQQueueable
		/// so no locking is required here whatsoever.
		/// </summary>
		/// <returns>Return result of a command execution. This may be nothing if the command will fail.</returns>
		object Execute();
	}
}
