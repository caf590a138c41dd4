namespace MiviTia.Communication
{
    using System;

    /// <summary>
    /// Builds communication objects through reflection, so a new transport only needs a class that
    /// follows the naming pattern.
    /// </summary>
    public class CommunicationFactory : ICommunicationFactory
    {
        public CommunicationFactory()
        {
        }

        /* Creates the communication object whose type is named after the communication method */
        public ICommunication Create(CommunicationType method, params object[] paramArray)
        {
            ICommunication communication = null;

            // For example, Shell resolves to
            // MiviTia.Communication.Shell.ShellCommunication. Type.GetType
            // without an assembly name searches only the calling assembly and mscorlib.
            string methodName = Enum.GetName(typeof(CommunicationType), method);
            Type type = Type.GetType("MiviTia.Communication." + methodName + "." + methodName + "Communication");

            if (null != type)
            {
                // paramArray must match one of that type's constructors, or CreateInstance throws
                // MissingMethodException.
                communication = (ICommunication)Activator.CreateInstance(type, paramArray);
            }

            // Returns null when no type matches the name, so callers end up holding a null
            // communication object.
            return communication;
        }
    }
}
