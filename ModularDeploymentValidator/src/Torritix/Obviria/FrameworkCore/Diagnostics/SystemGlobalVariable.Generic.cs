namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading;

    /// <summary>
    /// A single value stored as a data-contract file; reads and writes open it without sharing, and
    /// sharing violations are retried every 50 ms until they succeed.
    /// </summary>
    public sealed class SystemGlobalVariable<TValue> : SystemGlobalVariable
    {
        private readonly string _VariablePathName;

        public TValue Value
        {
            get
            {
                while (true)
                {
                    try
                    {
                        // A missing file yields the default value of TValue.
                        if (File.Exists(_VariablePathName))
                        {
                            using (var objStream = File.Open(_VariablePathName, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                var objSerializer = new DataContractSerializer(typeof(TValue));
                                return (TValue)objSerializer.ReadObject(objStream);
                            }
                        }
                        break;
                    }
                    catch (IOException)
                    {
                        // This exceptions cannot be processed correctly somewhere above in call stack
                        // Process this exception here (terminate application by getting into deadlock :))
                        Thread.Sleep(50);
                    }
                }
                return default;
            }
            set
            {
                while (true)
                {
                    try
                    {
                        var strHomePathName = System.IO.Path.GetDirectoryName(_VariablePathName);
                        // The shared folder may have been removed by Clear, so it is recreated on
                        // every write.
                        if (!Directory.Exists(strHomePathName))
                            Directory.CreateDirectory(strHomePathName);
                        using (var objStream = File.Open(_VariablePathName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            var objSerializer = new DataContractSerializer(typeof(TValue));
                            objSerializer.WriteObject(objStream, value);
                        }
                        break;
                    }
                    catch (IOException)
                    {
                        // This exceptions cannot be processed correctly somewhere above in call stack
                        // Process this exception here (terminate application by getting into deadlock :))
                        Thread.Sleep(50);
                    }
                }
            }
        }

        private SystemGlobalVariable(String variablePathName)
        {
            _VariablePathName = variablePathName;
        }

        /// <summary>
        /// Get <see cref="SystemGlobalVariable{TValue}"/> instance given a variable name.
        /// </summary>
        /// <param name="name">The name of the variable to get</param>
        /// <returns>The object of <see cref="SystemGlobalVariable{TValue}"/> class</returns>
        /// <remarks>
        /// The variable <see cref="Value"/> accessor allows to be accessed during sharing violation by other instances of the process. 
        /// The underlying implementation already performs all access logic to make data always intact of the actual value.
        /// There is a race condition in between 'try' and 'catch' statements, that exists in any case.
        /// </remarks>
        public static SystemGlobalVariable<TValue> Get(String name)
        {
            // Each name maps to "<name>.var" in the shared folder; equal names in any process
            // refer to the same value.
            return new SystemGlobalVariable<TValue>(System.IO.Path.Combine(System.IO.Path.GetTempPath(), FOLDER, name + ".var"));
        }
    }
}
