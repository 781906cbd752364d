/// <summary>
/// Eight distinct button styles; later names alias earlier ones, so Green equals CTA and Disabled
/// equals Inactive.
/// </summary>
public enum ButtonType
{
	Normal,
	CTP,
	CTA,
	Social,
	Inactive,
	Loading,
	Tab,
	None,
	Secondary = Normal,
	Green = CTA,
	Notification = CTA,
	Dispatch = CTP,
	Facebook = Social,
	FacebookLogout = Normal,
	Off = Inactive,
	Disabled = Inactive,
	LoadingLightDisable = Loading
}
