/*
 * Defines small option enums for UI widgets: directions, list sources, notification order,
 * progress bar modes, slide axes, spinner validation timing and switch directions. Each starts at
 * zero except ColorPickerInputMode, whose None is -1.
 */
namespace UIWidgets
{
	public enum AccordionDirection
	{
		Horizontal = 0,
		Vertical,
	}

	public enum ColorPickerInputMode
	{
		None = -1,
		RGB = 0,
		HSV,
	}

	public enum ListViewDirection
	{
		Horizontal = 0,
		Vertical,
	}

	public enum ListViewSources
	{
		List = 0,
		File,
	}

	public enum NotifySequence
	{
		None = 0,
		First,
		Last,
	}

	public enum ProgressbarDirection
	{
		Horizontal = 0,
		Vertical,
	}

	public enum ProgressbarTextTypes
	{
		None = 0,
		Percent,
		Range,
	}

	public enum ProgressbarTypes
	{
		Determinate = 0,
		Indeterminate,
	}

	public enum SlideBlockAxis
	{
		LeftToRight = 0,
		TopToBottom,
		RightToLeft,
		BottomToTop,
	}

	public enum SpinnerValidation
	{
		OnKeyDown = 0,
		OnEndInput,
	}

	public enum SplitterType
	{
		Horizontal = 0,
		Vertical,
	}

	/// <summary>
	/// Orders its values differently from SlideBlockAxis, so TopToBottom is 3 here but 1 there;
	/// casting between the two enums mismatches directions.
	/// </summary>
	public enum SwitchDirection
	{
		LeftToRight = 0,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}
}
