/*
 * Concrete screen that adds nothing to the BaseScreen behavior it inherits.
 */
using VelraVel.Common.Runtime.Gui;

public class SimpleScreen : BaseScreen
{

}
