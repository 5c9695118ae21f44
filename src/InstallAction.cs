/*
 * Base of an install step: a Name, which Installation.Run logs, plus Commit and Rollback.
 */
namespace Setup.Core.InstallActions.Base
{
	public abstract class InstallAction
	{
		protected string m_lastError;

		public readonly string Name;

		protected InstallAction(string name)
		{
			Name = name;
		}

		public abstract void Commit();
		public abstract void Rollback();
	}
}
