/// <summary>
/// The actions a binding slot of InputSetup assigns: every slot registers each value, and the
/// name forms the persistent key ("InputPrimary" + "Jump").
/// </summary>
public enum InputType
{
	AttackPrimary,
	AttackSecondary,
	EquipPrimary,
	EquipSecondary,
	SwapHands,
	SwapSets,
	MoveLeft,
	MoveRight,
	MoveUp,
	MoveDown,
	Jump,
	Mutate,
	Escape,
	JoystickAimLeft,
	JoystickAimUp,
}
