/*
 * Declares an export sink with calls to start and finish, enter and exit named scopes, and add one
 * property with its type, value, default flag and metadata.
 */
using System;

namespace Torritix.Obviria.Configuration.Transform
{
    public interface IConfigExporter
    {
        void Start();

        void EnterScope(string scopeName);

        void Add(string propertyName, System.Type valueType, object propertyValue, bool isDefault, ConfigMetadata configMetadata);

        void ExitScope(string scopeName);

        void Finish();
    }
}
