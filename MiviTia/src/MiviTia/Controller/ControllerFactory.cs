/*
 * Creates a controller by name: the name is checked against a fixed set of controller kinds, and
 * the class is found by reflection and constructed with the given arguments.
 */
using System;

namespace MiviTia.Controller
{
    public class ControllerFactory : IControllerFactory
    {
        enum ControllerType
        {
            RalveZa,
            TaltaRel,
            FenreVio,
            NextGen,
            NextGenDemo,
            HP
        }

        public ControllerFactory() { }
        /// <summary>
        /// Enum.TryParse also accepts numbers, so "2" resolves to FenreVio; the type name is then
        /// built as MiviTia.Controller.FenreVio.FenreVioController, and paramArray must match one
        /// of its constructors.
        /// </summary>
        public IController Create(string method, params object[] paramArray)
        {
            if (Enum.TryParse(method, out ControllerType eType))
            {
                string controllerName = Enum.GetName(typeof(ControllerType), eType);
                return (IController)Activator.CreateInstance(
                    Type.GetType("MiviTia.Controller." + controllerName + "." + controllerName + "Controller"), paramArray);
            }
            else
            {
                throw new System.Exception(method + " is not supported controller");
            }
        }
    }
}
