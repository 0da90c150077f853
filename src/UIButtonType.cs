/// <summary>
/// The look of a button (MyUtil.SetUIButtonSprite): its sprites are named "button_" + the lower-case name + "_normal"/"_pressed".
/// </summary>
public enum UIButtonType
{
	Accept, Big_Green, Big_Yellow, BtnGray, BtnYellow, Close, CustomCommon, CustomNo, DISABLED_NEW, GRAY, GREEN, GREY, GREY_button,
	Gray, Green, Grey, Inactive, ORANGE, RED, RED_STATE, RED_button, REGULAR, SEND_LOCKED, SEND_OPEN, STANDART_NEW, White, Yellow,
	blue, green
}
