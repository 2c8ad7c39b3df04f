/// <summary>
/// Imported by UserControls; the controls it uses (InputController, InputSetup, InputType) are in
/// the global namespace, so this namespace holds nothing.
/// </summary>
namespace Controls {
}
