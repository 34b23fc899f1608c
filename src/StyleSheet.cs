/*
 * Builds the game's UI styles and registers them by name with UIKit. Init creates each style from
 * Style.New() plus a chain of setters, then passes it to UIKit.AddStyle under a key read from one
 * of the public static string fields declared below it. The fields give each key a single
 * definition, so a style is named by the same string wherever that field is used. The class holds
 * no state besides those key strings. Nothing is stored here after registration: every Style built
 * goes straight to UIKit, and these entries are added only when Init runs.
 */
using UnityEngine;

public static class StyleSheet
{
	/// <summary>
	/// Runs as one straight sequence of AddStyle calls, with no branches and no return value. Each
	/// call builds a new Style and registers it under the value its key field holds at that moment,
	/// so reassigning a field before Init runs changes the key that gets registered. Calling Init a
	/// second time repeats every AddStyle with the same keys, and how a repeated key is handled is
	/// decided inside UIKit, not here. Setter chains are only read left to right as written;
	/// nothing here reorders or merges them.
	/// </summary>
	public static void Init()
	{
		// Sets more properties than any other entry in Init: font flags, font and material names,
		// all three color blocks, a size with a cap of 100, a zero button border, Color.white
		// through the Color overload of SetFontColor, the "default" sound id, zero spacing and
		// wrapping on. Later entries set only a few properties each, and this method gives no
		// value to anything they leave out.
		UIKit.AddStyle(StyleSheet.Global, Style.New().SetFontBold(false).SetFontSmallCaps(false).SetFontAllCaps(false).SetFont("_normal").SetFontMaterial("_Standard").SetButtonColorBlock(85665106U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 70732287U, 70732287U).SetIconColorBlock(uint.MaxValue, 70732287U, 70732287U).SetFontSize(16f).SetMaxFontSize(100).SetButtonBorder(0).SetFontColor(Color.white).SetSoundId("default").SetCharSpacing(0f).SetWordSpacing(0f).SetFontWrap(true));
		// Bold, NoBackground and AllCaps each change one property and nothing else. WhiteIcon
		// passes the same value to all three slots of its icon block.
		UIKit.AddStyle(StyleSheet.Bold, Style.New().SetFontBold(true));
		UIKit.AddStyle(StyleSheet.NoBackground, Style.New().SetBackgroundColor(0U));
		UIKit.AddStyle(StyleSheet.AllCaps, Style.New().SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.WhiteIcon, Style.New().SetIconColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue));
		// Repeats Global's button, font and icon color blocks number for number. Nothing links the
		// two copies, so changing those values in Global does not change MainMenu. It adds the
		// bold material, a size fixed at 16 with a cap of 16, toggle colors and its own
		// "main_menu" sound id.
		UIKit.AddStyle(StyleSheet.MainMenu, Style.New().SetBackgroundColor(82U).SetFontMaterial("_Bold").SetFontSize(16f).SetMaxFontSize(16).SetFontColor(1707147263U).SetButtonColorBlock(85665106U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 70732287U, 70732287U).SetIconColorBlock(uint.MaxValue, 70732287U, 70732287U).SetToggleOnColor(4289593599U).SetCounterToggleOnColor(70732287U).SetSoundId("main_menu"));
		UIKit.AddStyle(StyleSheet.MainMenuButtons, Style.New().SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.BackgroundBarTop, Style.New().SetBackgroundColor(82U));
		// Uses the same background value as BackgroundBarTop and MainMenu. Its button block is
		// three zeros, and its font and icon blocks keep a color in the first slot.
		UIKit.AddStyle(StyleSheet.BackgroundBarBottom, Style.New().SetBackgroundColor(82U).SetButtonColorBlock(0U, 0U, 0U).SetFontColorBlock(1707147263U, 1707147263U, 1707147263U).SetIconColorBlock(uint.MaxValue, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.MainMenuTabs, Style.New().SetBackgroundColor(69U).SetForegroundColor(4294967053U).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.OptionsMenuLabels, Style.New().SetFontColor(Color.white));
		// Matches WindowDropdown further down in most values. The two differ only in the first
		// button color, and WindowDropdown also sets a foreground color, so an edit to one has to
		// be copied by hand to keep them alike. A font size of -1 paired with a separate cap
		// appears in many entries below as well.
		UIKit.AddStyle(StyleSheet.OptionsDropdown, Style.New().SetFontColor(1707147263U).SetButtonColorBlock(135865072U, 255U, 4289593599U).SetIconColorBlock(1707147263U, 4289921279U, 4289921279U).SetFontColorBlock(1707147263U, 4289921279U, 119879167U).SetBackgroundColor(42U).SetToggleOnColor(4289593599U).SetCounterToggleOnColor(119879167U).SetFontAllCaps(true).SetFontSize(-1f).SetMaxFontSize(50));
		// Has the same caps flag, size, foreground color and icon block as WindowSlider. The two
		// differ only in background and toggle-on color.
		UIKit.AddStyle(StyleSheet.OptionsSlider, Style.New().SetFontAllCaps(true).SetFontSize(13f).SetBackgroundColor(4294967117U).SetForegroundColor(221136127U).SetToggleOnColor(uint.MaxValue).SetIconColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue));
		// Uses the same value for background and first button color. ModItem and
		// AvailableAtNextRank use that value as their background as well.
		UIKit.AddStyle(StyleSheet.SaveItem, Style.New().SetBackgroundColor(4294967044U).SetButtonColorBlock(4294967044U, 109U, 4289593599U).SetFontColorBlock(4294967193U, 70732287U, 70732287U));
		UIKit.AddStyle(StyleSheet.SaveTitleText, Style.New().SetFontAllCaps(true).SetFontSize(22f));
		UIKit.AddStyle(StyleSheet.ModItem, Style.New().SetBackgroundColor(4294967044U).SetButtonColorBlock(4294967044U, 1707147025U, 1707147042U).SetToggleOnColor(1707147042U).SetCounterToggleOnColor(uint.MaxValue).SetFontColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue));
		UIKit.AddStyle(StyleSheet.ModTitleText, Style.New().SetFontAllCaps(true).SetFontSize(16f));
		// Sets its button block to three zeros while font and icon blocks keep colors, and sets
		// the font color to their first value. MessageReply uses the same button, font-block and
		// font-color values without the icon block.
		UIKit.AddStyle(StyleSheet.OpenInWorkshop, Style.New().SetFontAllCaps(true).SetFontSize(14f).SetButtonColorBlock(0U, 0U, 0U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColor(1707147263U));
		UIKit.AddStyle(StyleSheet.OpenWorkshop, Style.New().SetFontSize(18f));
		// Passes the same value to all three icon slots.
		UIKit.AddStyle(StyleSheet.ModCheckbox, Style.New().SetButtonColorBlock(4294967044U, 4294967054U, 4294967065U).SetIconColorBlock(16777215U, 16777215U, 16777215U));
		UIKit.AddStyle(StyleSheet.ModInfoMainText, Style.New().SetFontColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.DragLine, Style.New().SetBackgroundColor(1707147263U));
		UIKit.AddStyle(StyleSheet.SaveDetailsText, Style.New().SetFontSize(17f).SetFontColor(4294967193U));
		// Uses character spacing 33 and word spacing 12. RatingSummaryTitle repeats that pair at
		// size 26 instead of 30.
		UIKit.AddStyle(StyleSheet.SaveLoadTitle, Style.New().SetFontSize(30f).SetCharSpacing(33f).SetWordSpacing(12f));
		// Uses a zero first button color with colored second and third slots, and gives the icon
		// block its own first value.
		UIKit.AddStyle(StyleSheet.DeleteSaveButton, Style.New().SetButtonColorBlock(0U, 4289593599U, 4289593599U).SetIconColorBlock(6668543U, uint.MaxValue, uint.MaxValue));
		UIKit.AddStyle(StyleSheet.JsonBox, Style.New().SetBackgroundColor(34U));
		UIKit.AddStyle(StyleSheet.ReverseButton, Style.New().SetFontSize(23f).SetFontColorBlock(4289593599U, 70732287U, 70732287U).SetFontColor(4289593599U));
		UIKit.AddStyle(StyleSheet.AddFieldButton, Style.New().SetFontSize(15f));
		UIKit.AddStyle(StyleSheet.DarkerBackground, Style.New().SetBackgroundColor(128U));
		// Pairs a -1 size capped at 23 with the "_Outline" material and character spacing 5.
		// LevelItemDesc shares the material and spacing but uses a fixed size of 20 and sets
		// Color.white through the Color overload instead of a packed number.
		UIKit.AddStyle(StyleSheet.LevelItemText, Style.New().SetFontSize(-1f).SetMaxFontSize(23).SetFontMaterial("_Outline").SetFontColor(4291185663U).SetCharSpacing(5f));
		UIKit.AddStyle(StyleSheet.LevelItemBackground, Style.New().SetBackgroundColor(7515107U));
		UIKit.AddStyle(StyleSheet.LevelItemOverlay, Style.New().SetBackgroundColor(152U));
		UIKit.AddStyle(StyleSheet.LevelItemDesc, Style.New().SetFontMaterial("_Outline").SetFontSize(20f).SetMaxFontSize(20).SetCharSpacing(5f).SetFontColor(Color.white));
		// This is the only spacing value here with a fractional part below 20. Like the other
		// SetCharSpacing calls, it takes a float.
		UIKit.AddStyle(StyleSheet.DifficultyTitle, Style.New().SetFontSize(-1f).SetBackgroundColor(76U).SetFontColor(4004131327U).SetCharSpacing(14.4f));
		// Shares its button color block with SandboxButton. The two differ in font size: -1 here
		// and a fixed 16 there.
		UIKit.AddStyle(StyleSheet.DifficultyButtons, Style.New().SetFontSize(-1f).SetFontAllCaps(true).SetButtonColorBlock(989807U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.SandboxButton, Style.New().SetFontAllCaps(true).SetButtonColorBlock(989807U, 4289593599U, 4289593599U).SetFontSize(16f));
		// UploadToWorkshop and UploadProgress both use size 24 and the "_Light" material. Only
		// UploadToWorkshop adds caps and a button block.
		UIKit.AddStyle(StyleSheet.UploadToWorkshop, Style.New().SetFontAllCaps(true).SetButtonColorBlock(128U, 4289593599U, 4289593599U).SetFontSize(24f).SetFontMaterial("_Light"));
		UIKit.AddStyle(StyleSheet.UploadProgress, Style.New().SetFontSize(24f).SetFontMaterial("_Light"));
		// Its button block has three different values, unlike most blocks here, whose last two
		// match. SkillBar reuses the last two of these button values and the same toggle-on color.
		// MoneyButton uses that toggle value in the last two slots of its font block.
		UIKit.AddStyle(StyleSheet.GameUI, Style.New().SetFontMaterial("_Bold").SetFontSize(24f).SetMaxFontSize(24).SetButtonColorBlock(218959257U, 4287693038U, 4289742830U).SetFontColorBlock(1707147263U, 70732287U, 70732287U).SetToggleOnColor(4287693055U).SetBackgroundColor(218959274U).SetCounterToggleOnColor(119879167U).SetForegroundColor(153630267U));
		// MiniTitle uses one value for its font color. StatColumns uses that value as its
		// background, and ObjectWindowType uses it as its font color.
		UIKit.AddStyle(StyleSheet.MiniTitle, Style.New().SetFontSize(12f).SetMaxFontSize(12).SetFontColor(4294967177U).SetBackgroundColor(4294967089U));
		UIKit.AddStyle(StyleSheet.MiniMiniTitle, Style.New().SetFontSize(13f).SetMaxFontSize(13).SetFontColor(2730018815U));
		UIKit.AddStyle(StyleSheet.StatColumns, Style.New().SetFontColor(uint.MaxValue).SetBackgroundColor(4294967177U));
		// Sets one value as the font color and as the first slot of both the button and font
		// blocks, with a border of 2. ResearchNextButton, HireButton, DaySummaryBottomBar and
		// ConfirmationDialogButtons repeat this same set with their own sizes and extras. Nothing
		// ties the copies together, so each one is edited separately.
		UIKit.AddStyle(StyleSheet.OutlineButton, Style.New().SetFontColor(1707147263U).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonBorder(2));
		UIKit.AddStyle(StyleSheet.GameBar, Style.New().SetFontSize(22f).SetMaxFontSize(22));
		UIKit.AddStyle(StyleSheet.ResourcesBackground, Style.New().SetBackgroundColor(212U));
		UIKit.AddStyle(StyleSheet.ResourceDivider, Style.New().SetBackgroundColor(373644543U));
		UIKit.AddStyle(StyleSheet.ContextPanel, Style.New().SetBackgroundColor(79U));
		// Shares its background, button block and icon block with GameBarButtons and InGameMenu.
		// Its size is -1 capped at 20 rather than a fixed size.
		UIKit.AddStyle(StyleSheet.DateAndTimeControls, Style.New().SetFontSize(-1f).SetMaxFontSize(20).SetBackgroundColor(127U).SetButtonColorBlock(127U, 178U, 178U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(uint.MaxValue, 4289593599U, 4289593599U));
		// Matches InGameMenu value for value except for font size and cap (14 here, 17 there) and
		// the sound id string.
		UIKit.AddStyle(StyleSheet.GameBarButtons, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontColor(1707147263U).SetBackgroundColor(127U).SetButtonColorBlock(127U, 178U, 178U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetToggleOnColor(178U).SetCounterToggleOnColor(4289593599U).SetSoundId("bottom_bar_buttons"));
		// Uses one value for all three button slots, so the button color stays the same in every
		// state this block covers, and turns bold on.
		UIKit.AddStyle(StyleSheet.MessageButton, Style.New().SetButtonColorBlock(212U, 212U, 212U).SetIconColorBlock(uint.MaxValue, 4288217343U, 4288217343U).SetFontColor(4289593599U).SetFontSize(-1f).SetFontBold(true));
		UIKit.AddStyle(StyleSheet.InGameMenu, Style.New().SetFontSize(17f).SetMaxFontSize(17).SetFontColor(1707147263U).SetBackgroundColor(127U).SetButtonColorBlock(127U, 178U, 178U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetToggleOnColor(178U).SetCounterToggleOnColor(4289593599U).SetSoundId("in_game_menu"));
		// ResearchBar and MoneyButton share an identical button block. MoneyButton adds bold and a
		// font block.
		UIKit.AddStyle(StyleSheet.ResearchBar, Style.New().SetFontSize(-1f).SetMaxFontSize(17).SetButtonColorBlock(4294967040U, 4294967043U, 4294967046U));
		UIKit.AddStyle(StyleSheet.MoneyButton, Style.New().SetFontBold(true).SetButtonColorBlock(4294967040U, 4294967043U, 4294967046U).SetFontColorBlock(uint.MaxValue, 4287693055U, 4287693055U));
		// TopRightButtons and BuildWindow share the same button block. Each sets its own sound id.
		UIKit.AddStyle(StyleSheet.TopRightButtons, Style.New().SetButtonColorBlock(68888190U, 207U, 207U).SetSoundId("top_right_buttons"));
		UIKit.AddStyle(StyleSheet.BuildWindow, Style.New().SetFontSize(18f).SetMaxFontSize(18).SetToggleOnColor(178U).SetButtonColorBlock(68888190U, 207U, 207U).SetIconColorBlock(1707147263U, 4289921279U, 4289921279U).SetFontColorBlock(1707147263U, 4289921279U, 4289921279U).SetCounterToggleOnColor(4289921279U).SetSoundId("build_menu_buttons"));
		UIKit.AddStyle(StyleSheet.PlaceButtonGridBackground, Style.New().SetBackgroundColor(210U));
		// Shares its button block with RankUpScrollBar. It adds a foreground color that GameUI,
		// MessageAreaBackground, the message-list and day-summary backgrounds and the window
		// dropdowns also use.
		UIKit.AddStyle(StyleSheet.PlaceButtonGridScrollView, Style.New().SetButtonColorBlock(4294967074U, 1707147243U, 1707147243U).SetForegroundColor(153630267U));
		// Has the same button block as NewlyAvailableItems. Its size is -1 capped at 15, while
		// NewlyAvailableItems uses a fixed 14.
		UIKit.AddStyle(StyleSheet.BuildGridButtons, Style.New().SetFontSize(-1f).SetMaxFontSize(15).SetFontAllCaps(true).SetFontColor(uint.MaxValue).SetButtonColorBlock(4294967053U, 4289921279U, 4289921279U).SetSoundId("build_object_buttons"));
		UIKit.AddStyle(StyleSheet.InfoButton, Style.New().SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(1707147263U, 4289921279U, 4289921279U));
		UIKit.AddStyle(StyleSheet.CategoryButtons, Style.New().SetFontSize(12f).SetMaxFontSize(12).SetSoundId("build_category_buttons"));
		UIKit.AddStyle(StyleSheet.BuildWindowInfoPanel, Style.New().SetBackgroundColor(255U).SetFontSize(18f).SetMaxFontSize(18).SetFontColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.BuildWindowInfoPanelTitle, Style.New().SetFontAllCaps(true).SetFontSize(22f).SetMaxFontSize(22));
		UIKit.AddStyle(StyleSheet.BuildWindowInfoPanelTags, Style.New().SetFontColor(3853445887U));
		// Sets the same "_Standard" material name that Global sets. It also gives its own fixed
		// size of 15 capped at 15.
		UIKit.AddStyle(StyleSheet.BuildWindowInfoDesc, Style.New().SetFontColor(2832851967U).SetFontMaterial("_Standard").SetFontSize(15f).SetMaxFontSize(15));
		UIKit.AddStyle(StyleSheet.BuildWindowMiniTitle, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontColor(4294967165U));
		// Pairs a -1 size with a cap of 30, the highest cap among the -1 entries except the two
		// dropdowns.
		UIKit.AddStyle(StyleSheet.ItemCountButton, Style.New().SetFontSize(-1f).SetMaxFontSize(30).SetBackgroundColor(1707147053U));
		UIKit.AddStyle(StyleSheet.ItemOrder, Style.New().SetBackgroundColor(4289921279U).SetFontColor(204425215U));
		UIKit.AddStyle(StyleSheet.AnimalCount, Style.New().SetFontColor(3902144767U).SetFontSize(-1f));
		// Uses a separate value for each of its font color, counter-toggle color and background,
		// and sets no button block.
		UIKit.AddStyle(StyleSheet.Search, Style.New().SetFontColor(3902144750U).SetCounterToggleOnColor(3902144648U).SetFontAllCaps(true).SetBackgroundColor(3902144523U).SetFontSize(14f));
		UIKit.AddStyle(StyleSheet.ResearchWindowBackground, Style.New().SetBackgroundColor(34674936U));
		// ResearchObjectButton and ResearchRankTab share a button block. The rank tab uses a fixed
		// 14 instead of -1 and adds a font block and counter-toggle color.
		UIKit.AddStyle(StyleSheet.ResearchObjectButton, Style.New().SetFontSize(-1f).SetMaxFontSize(15).SetFontAllCaps(true).SetFontColor(uint.MaxValue).SetButtonColorBlock(1134880786U, 4289921279U, 4289921279U));
		UIKit.AddStyle(StyleSheet.ResearchNextButton, Style.New().SetFontColor(1707147263U).SetFontSize(16f).SetMaxFontSize(16).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonBorder(2).SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.ResearchRankTab, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontAllCaps(true).SetFontColor(uint.MaxValue).SetButtonColorBlock(1134880786U, 4289921279U, 4289921279U).SetFontColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue).SetCounterToggleOnColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.AlreadyUnlockedSpacer, Style.New().SetFontSize(15f).SetMaxFontSize(15).SetFontAllCaps(true).SetFontColor(4294967121U).SetBackgroundColor(1451195U));
		// Matches AvailableAtNextRank in font color, size, cap, spacing, caps flag and "_Light"
		// material. The only difference is the background value.
		UIKit.AddStyle(StyleSheet.RecentThoughts, Style.New().SetBackgroundColor(153630443U).SetFontColor(1707147171U).SetFontSize(22f).SetMaxFontSize(22).SetCharSpacing(20.6f).SetFontAllCaps(true).SetFontMaterial("_Light"));
		// In the rank and rating text entries that follow, the size always equals the cap. Only
		// the two rating entries add character spacing, at 2.
		UIKit.AddStyle(StyleSheet.RankText, Style.New().SetFontSize(55f).SetMaxFontSize(55).SetFontMaterial("_Outline").SetBackgroundColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.RankTextSmall, Style.New().SetFontSize(16f).SetMaxFontSize(16));
		UIKit.AddStyle(StyleSheet.RatingText, Style.New().SetFontSize(28f).SetMaxFontSize(28).SetCharSpacing(2f));
		UIKit.AddStyle(StyleSheet.RankTextRankUp, Style.New().SetFontSize(75f).SetMaxFontSize(75));
		UIKit.AddStyle(StyleSheet.RatingTextRankUp, Style.New().SetFontSize(35f).SetMaxFontSize(35).SetCharSpacing(2f));
		UIKit.AddStyle(StyleSheet.AvailableAtNextRank, Style.New().SetBackgroundColor(4294967044U).SetFontColor(1707147171U).SetFontSize(22f).SetMaxFontSize(22).SetCharSpacing(20.6f).SetFontAllCaps(true).SetFontMaterial("_Light"));
		UIKit.AddStyle(StyleSheet.RankUpButton, Style.New().SetFontSize(18f).SetMaxFontSize(18).SetSoundId("rank_up").SetFontMaterial("_Standard"));
		UIKit.AddStyle(StyleSheet.NewlyAvailableItems, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontAllCaps(true).SetFontColor(2732975103U).SetButtonColorBlock(4294967053U, 4289921279U, 4289921279U).SetSoundId("newly_available_items"));
		UIKit.AddStyle(StyleSheet.RankUpScrollBar, Style.New().SetButtonColorBlock(4294967074U, 1707147243U, 1707147243U));
		// Uses the same value for the first button slot and the background. Its font block repeats
		// one value in all three slots.
		UIKit.AddStyle(StyleSheet.ThoughtAnalysisToggles, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontColor(2732975103U).SetCounterToggleOnColor(3882942719U).SetToggleOnColor(3612279039U).SetFontColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue).SetButtonColorBlock(11927329U, 3612278835U, 3612278869U).SetBackgroundColor(11927329U));
		UIKit.AddStyle(StyleSheet.CashflowText, Style.New().SetFontSize(15f).SetMaxFontSize(15));
		UIKit.AddStyle(StyleSheet.StickerItem, Style.New().SetFontSize(-1f).SetMaxFontSize(16).SetFontMaterial("_Outline"));
		UIKit.AddStyle(StyleSheet.CostBuildInfo, Style.New().SetFontBold(true).SetFontSize(22f).SetMaxFontSize(22).SetBackgroundColor(4294967089U));
		// Shares size, cap, character spacing and background with Credits at the end of Init. Only
		// the material differs, and "_Outline Drop Shadow" is passed as a single name that
		// includes its spaces.
		UIKit.AddStyle(StyleSheet.DayAnnouncerText, Style.New().SetFontSize(60f).SetMaxFontSize(60).SetCharSpacing(9.96f).SetFontMaterial("_Outline Drop Shadow").SetBackgroundColor(uint.MaxValue));
		// Matches DaySummaryTableBackground exactly. MessageListBackground differs from both only
		// in its background value.
		UIKit.AddStyle(StyleSheet.MessageAreaBackground, Style.New().SetBackgroundColor(153630443U).SetButtonColorBlock(1707147243U, 4289593579U, 4289593579U).SetForegroundColor(153630267U));
		UIKit.AddStyle(StyleSheet.MessageText, Style.New().SetFontMaterial("_Standard").SetFontSize(19f).SetMaxFontSize(19));
		// Asks for a font size of 13.5 but a cap of 14. SetMaxFontSize takes an int everywhere in
		// this method, so a cap can't be fractional the way a size can.
		UIKit.AddStyle(StyleSheet.MessageCloseButton, Style.New().SetFontSize(13.5f).SetMaxFontSize(14));
		UIKit.AddStyle(StyleSheet.MessageReply, Style.New().SetFontSize(19f).SetMaxFontSize(19).SetButtonColorBlock(0U, 0U, 0U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColor(1707147263U));
		UIKit.AddStyle(StyleSheet.MessageChosenReply, Style.New().SetFontColor(2276577023U));
		UIKit.AddStyle(StyleSheet.MessageListBackground, Style.New().SetBackgroundColor(102244603U).SetButtonColorBlock(1707147243U, 4289593579U, 4289593579U).SetForegroundColor(153630267U));
		UIKit.AddStyle(StyleSheet.MessageListToggleButtonsBackground, Style.New().SetBackgroundColor(85665266U));
		// Sets background, all button slots and toggle-on color to zero. Only the icon block and
		// counter-toggle color keep a color.
		UIKit.AddStyle(StyleSheet.MessageListToggleButtons, Style.New().SetBackgroundColor(0U).SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetToggleOnColor(0U).SetCounterToggleOnColor(4289593599U));
		UIKit.AddStyle(StyleSheet.MessageListRow, Style.New().SetButtonColorBlock(11927365U, 11927399U, 11927423U));
		UIKit.AddStyle(StyleSheet.MessageDeleteButton, Style.New().SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(uint.MaxValue, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.Window, Style.New().SetFontSize(16f).SetMaxFontSize(16).SetBackgroundColor(153630437U).SetFontColor(uint.MaxValue));
		// Uses one value for all three button slots and the background. It sets Color.white
		// through the Color overload.
		UIKit.AddStyle(StyleSheet.TitleBar, Style.New().SetButtonColorBlock(85665266U, 85665266U, 85665266U).SetBackgroundColor(85665266U).SetFontSize(18f).SetMaxFontSize(18).SetFontAllCaps(true).SetFontColor(Color.white));
		UIKit.AddStyle(StyleSheet.DismissButton, Style.New().SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(2847591679U, 1603652863U, 1603652863U).SetSoundId("dismiss_button"));
		// This is the only entry that builds its color with Style.ColorFromHex from a long literal
		// instead of passing a uint. The same number is used as a uint font color by
		// RecentThoughts and AvailableAtNextRank.
		UIKit.AddStyle(StyleSheet.WindowTopLine, Style.New().SetBackgroundColor(Style.ColorFromHex(1707147171L)));
		// Has the same second and third button slots as the first two slots of its font block's
		// opposite: the button block ends in two equal values, and the font block ends in two
		// other equal values.
		UIKit.AddStyle(StyleSheet.WindowTabs, Style.New().SetFontSize(-1f).SetMaxFontSize(16).SetButtonColorBlock(155014655U, uint.MaxValue, uint.MaxValue).SetFontColorBlock(uint.MaxValue, 102574591U, 102574591U).SetSoundId("window_tab"));
		UIKit.AddStyle(StyleSheet.WindowDropdown, Style.New().SetFontColor(1707147263U).SetForegroundColor(153630267U).SetButtonColorBlock(85665264U, 255U, 4289593599U).SetIconColorBlock(1707147263U, 4289921279U, 4289921279U).SetFontColorBlock(1707147263U, 4289921279U, 119879167U).SetBackgroundColor(42U).SetToggleOnColor(4289593599U).SetCounterToggleOnColor(119879167U).SetFontAllCaps(true).SetFontSize(-1f).SetMaxFontSize(50));
		UIKit.AddStyle(StyleSheet.WindowDropdownScrollbar, Style.New().SetForegroundColor(153630267U).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.WindowDropdownButtonBackground, Style.New().SetBackgroundColor(85665235U).SetButtonColorBlock(85665235U, 51056595U, 4289593599U).SetIconColorBlock(1707147263U, 4289921279U, 4289921279U));
		UIKit.AddStyle(StyleSheet.WindowSliderTitle, Style.New().SetFontAllCaps(true).SetFontSize(16f));
		// Compared with OptionsSlider, it changes only the background and toggle-on color.
		UIKit.AddStyle(StyleSheet.WindowSlider, Style.New().SetFontAllCaps(true).SetFontSize(13f).SetBackgroundColor(1466594303U).SetForegroundColor(221136127U).SetToggleOnColor(1707147263U).SetIconColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue));
		UIKit.AddStyle(StyleSheet.TitleBarCheckBox, Style.New().SetFontSize(14f).SetFontColor(2665217919U).SetButtonColorBlock(107U, 4294967210U, 4294967210U));
		UIKit.AddStyle(StyleSheet.StaffTitle, Style.New().SetFontSize(22f).SetMaxFontSize(22).SetFontColor(1707147263U));
		UIKit.AddStyle(StyleSheet.StaffSubTitle, Style.New().SetFontSize(17f).SetMaxFontSize(17));
		UIKit.AddStyle(StyleSheet.StaffSalary, Style.New().SetFontSize(17f).SetMaxFontSize(17).SetFontColor(2409407231U));
		UIKit.AddStyle(StyleSheet.StaffSalaryInWindow, Style.New().SetFontSize(15f).SetMaxFontSize(15).SetFontColor(3486502911U));
		UIKit.AddStyle(StyleSheet.StaffDesc, Style.New().SetFontSize(-1f).SetMaxFontSize(16).SetFontColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.StaffContentBackground, Style.New().SetBackgroundColor(153630443U));
		UIKit.AddStyle(StyleSheet.StaffRowBackground, Style.New().SetBackgroundColor(84U));
		UIKit.AddStyle(StyleSheet.CurrentTaskText, Style.New().SetFontSize(-1f).SetMaxFontSize(15));
		// Uses a zero button block and a colored icon block over the same background value as
		// TitleBar and DaySummaryBottomBar.
		UIKit.AddStyle(StyleSheet.HireTabBottomBar, Style.New().SetBackgroundColor(85665266U).SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.HireButton, Style.New().SetFontColor(1707147263U).SetFontSize(16f).SetMaxFontSize(16).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonBorder(2).SetSoundId("hire_button"));
		// Repeats one value in all three font-block slots. It sets a button block that differs
		// from the outline pattern used by HireButton.
		UIKit.AddStyle(StyleSheet.FireButton, Style.New().SetFontColor(uint.MaxValue).SetFontSize(14f).SetMaxFontSize(14).SetButtonColorBlock(3460564223U, 4289593599U, 4289593599U).SetFontColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue).SetSoundId("fire_button"));
		// Reuses the "dropdown_item" sound id rather than a name of its own.
		UIKit.AddStyle(StyleSheet.CancelButton, Style.New().SetButtonColorBlock(2172748108U, 4289593599U, 4289593599U).SetSoundId("dropdown_item"));
		UIKit.AddStyle(StyleSheet.LevelUpText, Style.New().SetFontSize(30f).SetFontMaterial("_Light").SetFontColor(4294745343U));
		// Builds its font block from the Color overload with Color.white in all three slots, while
		// its font color is a packed uint. ExitFromZoneTool shares the caps flag, font color and
		// the last two button slots, but uses a different background and first button value plus a
		// fixed size of 16.
		UIKit.AddStyle(StyleSheet.ZoneButton, Style.New().SetFontAllCaps(true).SetFontColor(1707147263U).SetCounterToggleOnColor(4289593599U).SetFontColorBlock(Color.white, Color.white, Color.white).SetButtonColorBlock(119U, 178U, 178U).SetBackgroundColor(119U).SetFontSize(-1f));
		UIKit.AddStyle(StyleSheet.ExitFromZoneTool, Style.New().SetFontAllCaps(true).SetFontColor(1707147263U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonColorBlock(51U, 178U, 178U).SetBackgroundColor(51U).SetFontSize(16f));
		UIKit.AddStyle(StyleSheet.StaffTooltip, Style.New().SetFontSize(-1f).SetMaxFontSize(17).SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.StaffTooltipUnderText, Style.New().SetFontColor(4294967218U));
		// Uses the same value for background and first button slot as ExitFromZoneTool.
		UIKit.AddStyle(StyleSheet.TaskFilterToggle, Style.New().SetButtonColorBlock(51U, 1747986022U, 1747986056U).SetBackgroundColor(51U).SetToggleOnColor(1747986107U));
		UIKit.AddStyle(StyleSheet.AnimalRow, Style.New().SetFontSize(-1f).SetMaxFontSize(15).SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.AnimalRowBackground, Style.New().SetBackgroundColor(4294967049U));
		UIKit.AddStyle(StyleSheet.DaySummaryTableBackground, Style.New().SetBackgroundColor(153630443U).SetButtonColorBlock(1707147243U, 4289593579U, 4289593579U).SetForegroundColor(153630267U));
		// Uses the same value for the first button slot and the background, and repeats one value
		// in the other two slots.
		UIKit.AddStyle(StyleSheet.DaySummaryTableHighlight, Style.New().SetButtonColorBlock(4294967065U, 2615672661U, 2615672661U).SetBackgroundColor(4294967065U));
		UIKit.AddStyle(StyleSheet.DaySummaryBottomBar, Style.New().SetBackgroundColor(85665266U).SetFontColor(1707147263U).SetFontSize(16f).SetMaxFontSize(16).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonBorder(2));
		UIKit.AddStyle(StyleSheet.MoneySummaryPage, Style.New().SetFontSize(22f).SetMaxFontSize(22));
		UIKit.AddStyle(StyleSheet.MoneySummaryCosts, Style.New().SetFontColor(4279966719U));
		UIKit.AddStyle(StyleSheet.MoneySummaryTitle, Style.New().SetFontSize(26f).SetMaxFontSize(26));
		UIKit.AddStyle(StyleSheet.RatingSummaryPage, Style.New().SetFontSize(20f).SetMaxFontSize(20));
		UIKit.AddStyle(StyleSheet.RatingSummaryOnBar, Style.New().SetFontSize(17f).SetMaxFontSize(17).SetToggleOnColor(1707147263U));
		UIKit.AddStyle(StyleSheet.RatingSummaryNextLevelCircle, Style.New().SetFontSize(18f).SetMaxFontSize(18).SetFontColor(1707147263U).SetBackgroundColor(186328063U));
		// Repeats SaveLoadTitle's spacing pair of 33 and 12 at a smaller size.
		UIKit.AddStyle(StyleSheet.RatingSummaryTitle, Style.New().SetFontSize(26f).SetMaxFontSize(26).SetCharSpacing(33f).SetWordSpacing(12f));
		UIKit.AddStyle(StyleSheet.RatingBox, Style.New().SetBackgroundColor(4294967061U));
		UIKit.AddStyle(StyleSheet.RatingBoxTitle, Style.New().SetFontSize(13f).SetMaxFontSize(13).SetCharSpacing(15f).SetWordSpacing(8f).SetFontAllCaps(true));
		UIKit.AddStyle(StyleSheet.RatingBoxAverage, Style.New().SetFontSize(20f).SetMaxFontSize(20).SetFontMaterial("_Light").SetFontColor(1707147263U));
		UIKit.AddStyle(StyleSheet.RatingBoxLabel, Style.New().SetFontSize(12f).SetMaxFontSize(12).SetFontColor(2394542335U));
		UIKit.AddStyle(StyleSheet.RatingBoxRating, Style.New().SetFontSize(24f).SetMaxFontSize(24).SetFontMaterial("_Light"));
		UIKit.AddStyle(StyleSheet.RatingTotal, Style.New().SetFontSize(44f).SetMaxFontSize(44).SetFontMaterial("_Standard"));
		UIKit.AddStyle(StyleSheet.RatingTotalLabel, Style.New().SetFontSize(16f).SetMaxFontSize(16).SetFontColor(1707147263U));
		UIKit.AddStyle(StyleSheet.RatingUnlockedAt, Style.New().SetFontSize(17f).SetMaxFontSize(17).SetBackgroundColor(71U).SetFontColor(4042173439U));
		// Shares its button block with ContentsGridButtons.
		UIKit.AddStyle(StyleSheet.Portrait, Style.New().SetBackgroundColor(255U).SetButtonColorBlock(255U, 125U, 90U));
		// Registers a Style straight from Style.New() with no setters, so this method gives this
		// key no property values at all.
		UIKit.AddStyle(StyleSheet.PortraitBar, Style.New());
		UIKit.AddStyle(StyleSheet.ObjectWindowName, Style.New().SetFontSize(-1f));
		UIKit.AddStyle(StyleSheet.ObjectWindowType, Style.New().SetFontSize(-1f).SetMaxFontSize(12).SetFontColor(4294967177U));
		// This is the only SetFontColorBlock call here with six arguments: three Color values, a
		// fourth color built with Utility.ColorFromHex (not the Style.ColorFromHex used for
		// WindowTopLine), then 0f and 1f. What the extra arguments mean is decided inside Style.
		UIKit.AddStyle(StyleSheet.TraitBar, Style.New().SetFontSize(-1f).SetMaxFontSize(17).SetFontColor(uint.MaxValue).SetFontColorBlock(Color.white, Color.white, Color.white, Utility.ColorFromHex(4294967091L), 0f, 1f).SetBackgroundColor(4294967088U));
		UIKit.AddStyle(StyleSheet.TalentBar, Style.New().SetToggleOnColor(16758271U));
		UIKit.AddStyle(StyleSheet.SkillBar, Style.New().SetToggleOnColor(4287693055U).SetButtonColorBlock(0U, 4287693038U, 4289742830U));
		// This is one of the few entries whose fixed size (10) is below its cap (14). In most
		// other fixed-size entries the two are equal.
		UIKit.AddStyle(StyleSheet.ContentsGridButtons, Style.New().SetFontSize(10f).SetMaxFontSize(14).SetFontColor(1653448959U).SetFontAllCaps(true).SetButtonColorBlock(255U, 125U, 90U));
		UIKit.AddStyle(StyleSheet.ObjectGridBackground, Style.New().SetBackgroundColor(79U));
		UIKit.AddStyle(StyleSheet.MoodBar, Style.New().SetBackgroundColor(1465341951U).SetToggleOnColor(1942502143U));
		UIKit.AddStyle(StyleSheet.MoodFace, Style.New().SetBackgroundColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.WaterQualityText, Style.New().SetFontSize(24f).SetMaxFontSize(24));
		UIKit.AddStyle(StyleSheet.GrowthBar, Style.New().SetBackgroundColor(1096693503U).SetToggleOnColor(3252171775U).SetFontColor(3252171775U));
		UIKit.AddStyle(StyleSheet.NextTalk, Style.New().SetFontSize(17f).SetMaxFontSize(17).SetFontColor(2498206719U));
		UIKit.AddStyle(StyleSheet.FoodChart, Style.New().SetFontColor(uint.MaxValue).SetFontSize(16f).SetMaxFontSize(16));
		UIKit.AddStyle(StyleSheet.FoodChartBox, Style.New().SetBackgroundColor(uint.MaxValue).SetFontColor(3204382975U).SetFontSize(13f).SetMaxFontSize(13));
		UIKit.AddStyle(StyleSheet.CheckBox, Style.New().SetButtonColorBlock(85665131U, 85665194U, 85665194U));
		// Calls SetMaxFontSize before SetFontSize, the opposite of the other entries. The key it
		// is stored under is the ObjectiveRow field's string, which differs from the field name.
		UIKit.AddStyle(StyleSheet.ObjectiveRow, Style.New().SetBackgroundColor(4294967065U).SetToggleOnColor(1707147263U).SetMaxFontSize(16).SetFontSize(-1f));
		// Shares its button block and font color with SkipButton. The two differ only in size: 18
		// here, 12 there.
		UIKit.AddStyle(StyleSheet.ObjectiveRowInfoButton, Style.New().SetFontSize(18f).SetFontColor(1707147263U).SetButtonColorBlock(85665024U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.SkipButton, Style.New().SetFontSize(12f).SetFontColor(1707147263U).SetButtonColorBlock(85665024U, 4289593599U, 4289593599U));
		// Gives its button block three different values and a separate toggle-on value and
		// background.
		UIKit.AddStyle(StyleSheet.ObjectiveToggle, Style.New().SetButtonColorBlock(16974948U, 36058866U, 170605298U).SetIconColorBlock(uint.MaxValue, uint.MaxValue, uint.MaxValue).SetToggleOnColor(34279853U).SetBackgroundColor(16974997U));
		UIKit.AddStyle(StyleSheet.ObjectivesTitleBar, Style.New().SetButtonColorBlock(153630437U, 153630437U, 153630437U));
		UIKit.AddStyle(StyleSheet.TooltipStyle, Style.New().SetBackgroundColor(85731071U).SetFontSize(16f).SetFontMaterial("_Bold"));
		UIKit.AddStyle(StyleSheet.TankWorldUI, Style.New().SetBackgroundColor(3031789U).SetFontSize(18f).SetMaxFontSize(18));
		UIKit.AddStyle(StyleSheet.StaffWorldUI, Style.New().SetBackgroundColor(9490162U));
		UIKit.AddStyle(StyleSheet.ItemCountBar, Style.New().SetToggleOnColor(uint.MaxValue).SetBackgroundColor(153630207U));
		UIKit.AddStyle(StyleSheet.TaskBubble, Style.New().SetBackgroundColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.TaskProgressBar, Style.New().SetBackgroundColor(uint.MaxValue));
		UIKit.AddStyle(StyleSheet.InfoBubble, Style.New().SetBackgroundColor(uint.MaxValue).SetFontSize(30f).SetMaxFontSize(30).SetFontMaterial("_Outline"));
		// Reuses the button block of ObjectiveRowInfoButton and SkipButton.
		UIKit.AddStyle(StyleSheet.NotificationStyle, Style.New().SetBackgroundColor(85731056U).SetButtonColorBlock(85665024U, 4289593599U, 4289593599U).SetFontSize(18f));
		// Sets the first slot of all three blocks from related values and repeats that font value
		// as the font color.
		UIKit.AddStyle(StyleSheet.ContextMenu, Style.New().SetButtonColorBlock(153U, 204U, 178U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColor(1707147263U).SetFontSize(18f));
		UIKit.AddStyle(StyleSheet.ConfirmationDialog, Style.New().SetBackgroundColor(68U).SetFontColor(uint.MaxValue).SetFontSize(18f).SetMaxFontSize(18));
		// Follows the OutlineButton pattern with a -1 size capped at 16.
		UIKit.AddStyle(StyleSheet.ConfirmationDialogButtons, Style.New().SetFontColor(1707147263U).SetFontSize(-1f).SetMaxFontSize(16).SetButtonColorBlock(1707147263U, 4289593599U, 4289593599U).SetFontColorBlock(1707147263U, 4289593599U, 4289593599U).SetButtonBorder(2));
		UIKit.AddStyle(StyleSheet.ConfirmationDialogMainBackground, Style.New().SetBackgroundColor(153630452U));
		UIKit.AddStyle(StyleSheet.ChangeHoverStatColumns, Style.New().SetFontSize(18f).SetMaxFontSize(18));
		UIKit.AddStyle(StyleSheet.VendingMachinePriceText, Style.New().SetFontSize(15f).SetMaxFontSize(15));
		UIKit.AddStyle(StyleSheet.VendingMachinePriceToggle, Style.New().SetFontSize(-1f).SetMaxFontSize(18).SetButtonColorBlock(0U, 0U, 0U).SetIconColorBlock(1707147263U, 4289593599U, 4289593599U));
		UIKit.AddStyle(StyleSheet.LikesDislikes, Style.New().SetFontSize(15f).SetMaxFontSize(15));
		UIKit.AddStyle(StyleSheet.Likes, Style.New().SetFontColor(3117971454U));
		UIKit.AddStyle(StyleSheet.Dislikes, Style.New().SetFontColor(3932184830U));
		// BestFit sets only the -1 size that many entries above combine with other settings.
		// NoWrap sets only the wrap flag, which Global sets to true.
		UIKit.AddStyle(StyleSheet.BestFit, Style.New().SetFontSize(-1f));
		UIKit.AddStyle(StyleSheet.NoWrap, Style.New().SetFontWrap(false));
		UIKit.AddStyle(StyleSheet.EmphasisValue, Style.New().SetFontSize(20f).SetMaxFontSize(20));
		// Registered under the WindowLargeText field's string, which differs from the field name.
		UIKit.AddStyle(StyleSheet.WindowLargeText, Style.New().SetFontSize(20f).SetMaxFontSize(20));
		UIKit.AddStyle(StyleSheet.SmallCapLabel, Style.New().SetFontSize(14f).SetMaxFontSize(14).SetFontBold(true).SetFontSmallCaps(true));
		UIKit.AddStyle(StyleSheet.TransitionScreen, Style.New().SetBackgroundColor(255U));
		UIKit.AddStyle(StyleSheet.LoadingScreen, Style.New().SetFontSize(40f).SetMaxFontSize(40).SetFontColor(Color.white));
		UIKit.AddStyle(StyleSheet.LoadingScreenSubText, Style.New().SetFontSize(22f).SetMaxFontSize(22).SetFontColor(4008636159U));
		// Has the smallest positive size in Init, 0.5. It turns wrapping off as NoWrap does, and
		// builds its font block from Unity's Color.white, Color.green and Color.red constants
		// instead of packed numbers.
		UIKit.AddStyle(StyleSheet.FloatText, Style.New().SetFontSize(0.5f).SetFontColor(Color.white).SetFontColorBlock(Color.white, Color.green, Color.red).SetFontWrap(false));
		UIKit.AddStyle(StyleSheet.DiagnosticUI, Style.New().SetFontSize(19f).SetMaxFontSize(19));
		UIKit.AddStyle(StyleSheet.ThoughtBubble, Style.New().SetFontSize(-1f).SetFontColor(218959359U));
		UIKit.AddStyle(StyleSheet.TopWindowBar, Style.New().SetBackgroundColor(437918438U));
		// Its last two button slots are uint.MaxValue, as in WhiteIcon's icon block.
		UIKit.AddStyle(StyleSheet.EmergencyWarningButton, Style.New().SetButtonColorBlock(4008636142U, uint.MaxValue, uint.MaxValue));
		// The same size, spacing and background as DayAnnouncerText, with the "_Credits" material.
		UIKit.AddStyle(StyleSheet.Credits, Style.New().SetFontSize(60f).SetMaxFontSize(60).SetCharSpacing(9.96f).SetFontMaterial("_Credits").SetBackgroundColor(uint.MaxValue));
	}

	/// <summary>
	/// The style keys follow. Each is a mutable public static string rather than a const. C# runs
	/// static field initializers before the first access to a static field of the class, so each
	/// key is set before Init reads it. UIKit receives the string value, not the field name.
	/// </summary>
	public static string Global = "Global";

	public static string Bold = "Bold";

	public static string NoBackground = "NoBackground";

	public static string AllCaps = "AllCaps";

	public static string WhiteIcon = "WhiteIcon";

	public static string MainMenu = "MainMenu";

	public static string MainMenuButtons = "MainMenuButtons";

	public static string BackgroundBarTop = "BackgroundBarTop";

	public static string BackgroundBarBottom = "BackgroundBarBottom";

	public static string MainMenuTabs = "MainMenuTabs";

	public static string OptionsMenuLabels = "OptionsMenuLabels";

	public static string OptionsDropdown = "OptionsDropdown";

	public static string OptionsSlider = "OptionsSlider";

	public static string SaveItem = "SaveItem";

	public static string SaveTitleText = "SaveTitleText";

	public static string ModItem = "ModItem";

	public static string ModTitleText = "ModTitleText";

	public static string OpenInWorkshop = "OpenInWorkshop";

	public static string OpenWorkshop = "OpenWorkshop";

	public static string ModCheckbox = "ModCheckbox";

	public static string ModInfoMainText = "ModInfoMainText";

	public static string DragLine = "DragLine";

	public static string SaveDetailsText = "SaveDetailsText";

	public static string SaveLoadTitle = "SaveLoadTitle";

	public static string DeleteSaveButton = "DeleteSaveButton";

	public static string JsonBox = "JsonBox";

	public static string ReverseButton = "ReverseButton";

	public static string AddFieldButton = "AddFieldButton";

	public static string DarkerBackground = "DarkerBackground";

	public static string LevelItemText = "LevelItemText";

	public static string LevelItemBackground = "LevelItemBackground";

	public static string LevelItemOverlay = "LevelItemOverlay";

	public static string LevelItemDesc = "LevelItemDesc";

	public static string DifficultyTitle = "DifficultyTitle";

	public static string DifficultyButtons = "DifficultyButtons";

	public static string SandboxButton = "SandboxButton";

	public static string UploadToWorkshop = "UploadToWorkshop";

	public static string UploadProgress = "UploadProgress";

	public static string GameUI = "GameUI";

	public static string MiniTitle = "MiniTitle";

	public static string MiniMiniTitle = "MiniMiniTitle";

	public static string StatColumns = "StatColumns";

	public static string OutlineButton = "OutlineButton";

	public static string GameBar = "GameBar";

	public static string ResourcesBackground = "ResourcesBackground";

	public static string ResourceDivider = "ResourceDivider";

	public static string DateAndTimeControls = "DateAndTimeControls";

	public static string GameBarButtons = "GameBarButtons";

	public static string MessageButton = "MessageButton";

	public static string ContextPanel = "ContextPanel";

	public static string ResearchBar = "ResearchBar";

	public static string MoneyButton = "MoneyButton";

	public static string TopRightButtons = "TopRightButtons";

	public static string InGameMenu = "InGameMenu";

	public static string BuildWindow = "BuildWindow";

	public static string PlaceButtonGridBackground = "PlaceButtonGridBackground";

	public static string PlaceButtonGridScrollView = "PlaceButtonGridScrollView";

	public static string BuildGridButtons = "BuildGridButtons";

	public static string InfoButton = "InfoButton";

	public static string CategoryButtons = "CategoryButtons";

	public static string BuildWindowInfoPanel = "BuildWindowInfoPanel";

	public static string BuildWindowInfoPanelTitle = "BuildWindowInfoPanelTitle";

	public static string BuildWindowInfoPanelTags = "BuildWindowInfoPanelTags";

	public static string BuildWindowInfoDesc = "BuildWindowInfoDesc";

	public static string BuildWindowMiniTitle = "BuildWindowMiniTitle";

	public static string ItemCountButton = "ItemCountButton";

	public static string ItemOrder = "ItemOrder";

	public static string AnimalCount = "AnimalCount";

	public static string Search = "Search";

	public static string ResearchWindowBackground = "ResearchWindowBackground";

	public static string ResearchObjectButton = "ResearchObjectButton";

	public static string ResearchNextButton = "ResearchNextButton";

	public static string ResearchRankTab = "ResearchRankTab";

	public static string AlreadyUnlockedSpacer = "AlreadyUnlockedSpacer";

	public static string RecentThoughts = "RecentThoughts";

	public static string RankText = "RankText";

	public static string RankTextSmall = "RankTextSmall";

	public static string RatingText = "RatingText";

	public static string RankTextRankUp = "RankTextRankUp";

	public static string RatingTextRankUp = "RatingTextRankUp";

	public static string AvailableAtNextRank = "AvailableAtNextRank";

	public static string RankUpButton = "RankUpButton";

	public static string NewlyAvailableItems = "NewlyAvailableItems";

	public static string RankUpScrollBar = "RankUpScrollBar";

	public static string ThoughtAnalysisToggles = "ThoughtAnalysisToggles";

	public static string CashflowText = "CashflowText";

	public static string StickerItem = "StickerItem";

	public static string CostBuildInfo = "CostBuildInfo";

	public static string DayAnnouncerText = "DayAnnouncerText";

	public static string MessageAreaBackground = "MessageAreaBackground";

	public static string MessageText = "MessageText";

	public static string MessageCloseButton = "MessageCloseButton";

	public static string MessageReply = "MessageReply";

	public static string MessageChosenReply = "MessageChosenReply";

	public static string MessageListBackground = "MessageListBackground";

	public static string MessageListToggleButtonsBackground = "MessageListToggleButtonsBackground";

	public static string MessageListToggleButtons = "MessageListToggleButtons";

	public static string MessageListRow = "MessageListRow";

	public static string MessageDeleteButton = "MessageDeleteButton";

	public static string Window = "Window";

	public static string TitleBar = "TitleBar";

	public static string DismissButton = "DismissButton";

	public static string WindowTopLine = "WindowTopLine";

	public static string WindowTabs = "WindowTabs";

	public static string WindowDropdown = "WindowDropdown";

	public static string WindowDropdownScrollbar = "WindowDropdownScrollbar";

	public static string WindowDropdownButtonBackground = "WindowDropdownButtonBackground";

	public static string WindowSliderTitle = "WindowSliderTitle";

	public static string WindowSlider = "WindowSlider";

	public static string TitleBarCheckBox = "TitleBarCheckBox";

	public static string StaffTitle = "StaffTitle";

	public static string StaffSubTitle = "StaffSubTitle";

	public static string StaffSalary = "StaffSalary";

	public static string StaffSalaryInWindow = "StaffSalaryInWindow";

	public static string StaffDesc = "StaffDesc";

	public static string StaffContentBackground = "StaffContentBackground";

	public static string StaffRowBackground = "StaffRowBackground";

	public static string CurrentTaskText = "CurrentTaskText";

	public static string HireTabBottomBar = "HireTabBottomBar";

	public static string HireButton = "HireButton";

	public static string FireButton = "FireButton";

	public static string CancelButton = "CancelButton";

	public static string LevelUpText = "LevelUpText";

	public static string ZoneButton = "ZoneButton";

	public static string ExitFromZoneTool = "ExitFromZoneTool";

	public static string StaffTooltip = "StaffTooltip";

	public static string StaffTooltipUnderText = "StaffTooltipUnderText";

	public static string TaskFilterToggle = "TaskFilterToggle";

	public static string AnimalRow = "AnimalRow";

	public static string AnimalRowBackground = "AnimalRowBackground";

	public static string DaySummaryTableBackground = "DaySummaryTableBackground";

	public static string DaySummaryTableHighlight = "DaySummaryTableHighlight";

	public static string DaySummaryBottomBar = "DaySummaryBottomBar";

	public static string MoneySummaryPage = "MoneySummaryPage";

	public static string MoneySummaryCosts = "MoneySummaryCosts";

	public static string MoneySummaryTitle = "MoneySummaryTitle";

	public static string RatingSummaryPage = "RatingSummaryPage";

	public static string RatingSummaryOnBar = "RatingSummaryOnBar";

	public static string RatingSummaryNextLevelCircle = "RatingSummaryNextLevelCircle";

	public static string RatingSummaryTitle = "RatingSummaryTitle";

	public static string RatingBox = "RatingBox";

	public static string RatingBoxTitle = "RatingBoxTitle";

	public static string RatingBoxAverage = "RatingBoxAverage";

	public static string RatingBoxLabel = "RatingBoxLabel";

	public static string RatingBoxRating = "RatingBoxRating";

	public static string RatingTotal = "RatingTotal";

	public static string RatingUnlockedAt = "RatingUnlockedAt";

	public static string RatingTotalLabel = "RatingTotalLabel";

	public static string Portrait = "Portrait";

	public static string PortraitBar = "PortraitBar";

	public static string ObjectWindowName = "ObjectWindowName";

	public static string ObjectWindowType = "ObjectWindowType";

	public static string TraitBar = "TraitBar";

	public static string TalentBar = "TalentBar";

	public static string SkillBar = "SkillBar";

	public static string ContentsGridButtons = "ContentsGridButtons";

	public static string ObjectGridBackground = "ObjectGridBackground";

	public static string MoodBar = "MoodBar";

	public static string MoodFace = "MoodFace";

	public static string WaterQualityText = "WaterQualityText";

	public static string GrowthBar = "GrowthBar";

	public static string NextTalk = "NextTalk";

	public static string FoodChart = "FoodChart";

	public static string FoodChartBox = "FoodChartBox";

	public static string CheckBox = "CheckBox";

	/// <summary>
	/// The stored key differs from the field name, so any lookup by a literal string has to use the
	/// value held here.
	/// </summary>
	public static string ObjectiveRow = "ObjectiveRowBackground";

	public static string ObjectiveRowInfoButton = "ObjectiveRowInfoButton";

	public static string SkipButton = "SkipButton";

	public static string ObjectiveToggle = "ObjectiveToggle";

	public static string ObjectivesTitleBar = "ObjectivesTitleBar";

	public static string TooltipStyle = "TooltipStyle";

	public static string TankWorldUI = "TankWorldUI";

	public static string FedTextTankWorldUI = "FedTextTankWorldUI";

	public static string StaffWorldUI = "StaffWorldUI";

	public static string ItemCountBar = "ItemCountBar";

	public static string TaskBubble = "TaskBubble";

	public static string TaskProgressBar = "TaskProgressBar";

	public static string InfoBubble = "InfoBubble";

	public static string TaskSkillNumber = "TaskSKillNumber";

	public static string NotificationStyle = "NotificationStyle";

	public static string ContextMenu = "ContextMenu";

	public static string ConfirmationDialog = "ConfirmationDialog";

	public static string ConfirmationDialogButtons = "ConfirmationDialogButtons";

	public static string ConfirmationDialogMainBackground = "ConfirmationDialogMainBackground";

	public static string ChangeHoverStatColumns = "ChangeHoverStatColumns";

	public static string VendingMachinePriceText = "VendingMachinePriceText";

	public static string VendingMachinePriceToggle = "VendingMachinePriceToggle";

	public static string LikesDislikes = "LikesDislikes";

	public static string Likes = "Likes";

	public static string Dislikes = "Dislikes";

	/// <summary>
	/// The key for the entry that sets only the -1 font size.
	/// </summary>
	public static string BestFit = "BestFit";

	public static string NoWrap = "NoWrap";

	public static string EmphasisValue = "EmphasisValue";

	/// <summary>
	/// The stored key differs from the field name, so a lookup by a literal string has to use this
	/// value.
	/// </summary>
	public static string WindowLargeText = "LargerText";

	public static string SmallCapLabel = "SmallCapLabel";

	public static string TransitionScreen = "TransitionScreen";

	public static string LoadingScreen = "LoadingScreen";

	public static string LoadingScreenSubText = "LoadingScreenSubText";

	/// <summary>
	/// The key for the entry registered with a 0.5 size, wrapping off and a Color-based font block.
	/// </summary>
	public static string FloatText = "FloatText";

	public static string DiagnosticUI = "DiagnosticUI";

	public static string ThoughtBubble = "ThoughtBubble";

	public static string TopWindowBar = "TopWindowBar";

	public static string EmergencyWarningButton = "EmergencyWarningButton";

	/// <summary>
	/// The key for the last entry registered in Init.
	/// </summary>
	public static string Credits = "Credits";
}
