using System.Collections;

namespace VapourShared
{
    /// <summary>
    /// Keeps the files that a set of downloads replaced, so that all of them are either dropped
    /// (Commit) or put back (Rollback) together.
    /// </summary>
    public class UpdateOrder
    {
        private ArrayList m_rollbackCommands = new ArrayList();

        public void AddRollbackCommand(RollbackCommand command)
        {
            this.m_rollbackCommands.Add(command);
        }

        public void Commit()
        {
            foreach (RollbackCommand command in this.m_rollbackCommands)
            {
                command.Commit();
            }
            this.m_rollbackCommands.Clear();
        }

        public void Rollback()
        {
            foreach (RollbackCommand command in this.m_rollbackCommands)
            {
                command.Rollback();
            }
            this.m_rollbackCommands.Clear();
        }
    }
}
