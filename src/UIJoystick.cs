/// <summary>
/// The movement joystick on panel_joystick; it works like the skill joystick.
/// </summary>
public class UIJoystick : UISkillJoystick
{
}
