namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     Specifies index of <see cref="TypeData" />.
    /// </summary>
    public enum TypeDataIndex
    {
        /// <summary>
        ///     Index of <see cref="TypeData.CreateInstance" />.
        /// </summary>
        CreateInstance,

        /// <summary>
        ///     Index of <see cref="TypeData.GetFullName" />.
        /// </summary>
        GetFullName,

        /// <summary>
        ///     Index of <see cref="TypeData.GetAssemblyQualifiedName" />.
        /// </summary>
        GetAssemblyQualifiedName,

        /// <summary>
        ///     Index of <see cref="TypeData.GetCustomAttributes" />.
        /// </summary>
        GetCustomAttributes,

        /// <summary>
        ///     Index of <see cref="TypeData.GetConstructors" />.
        /// </summary>
        GetConstructors,

        /// <summary>
        ///     Index of <see cref="TypeData.GetInstanceFields" />.
        /// </summary>
        GetInstanceFields,

        /// <summary>
        ///     Index of <see cref="TypeData.GetInstanceProperties" />.
        /// </summary>
        GetInstanceProperties,

        /// <summary>
        ///     Index of <see cref="TypeData.GetInstanceMethods" />.
        /// </summary>
        GetInstanceMethods,

        /// <summary>
        ///     Index of <see cref="TypeData.GetStaticFields" />.
        /// </summary>
        GetStaticFields,

        /// <summary>
        ///     Index of <see cref="TypeData.GetStaticProperties" />.
        /// </summary>
        GetStaticProperties,

        /// <summary>
        ///     Index of <see cref="TypeData.GetStaticMethods" />.
        /// </summary>
        GetStaticMethods,

        /// <summary>
        ///     Index of <see cref="TypeData.Custom" />.
        /// </summary>
        Custom
    }
}
