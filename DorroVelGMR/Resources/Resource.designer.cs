// Generated from the files in Resources/ (layout, values/strings.xml, xml), as the Android build makes it.

namespace DorroVel.GMR
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int aliasInput = 0x7f080000;
			public const int alreadyRegisteredButton = 0x7f080001;
			public const int busyIndicator = 0x7f080002;
			public const int chancesBottomTextView = 0x7f080003;
			public const int chancesMiddleTextView = 0x7f080004;
			public const int chancesTopTextView = 0x7f080005;
			public const int claimButton = 0x7f080006;
			public const int ContentFrame = 0x7f080007;
			public const int gain = 0x7f080008;
			public const int gainTextView = 0x7f080009;
			public const int loginButton = 0x7f08000a;
			public const int pswdConfirmInput = 0x7f08000b;
			public const int pswdInput = 0x7f08000c;
			public const int refInput = 0x7f08000d;
			public const int registerButton = 0x7f08000e;
			public const int settingsButton = 0x7f08000f;
			public const int ticketCount = 0x7f080010;
			public const int ticketsTextView = 0x7f080011;
			public const int timeLeftTextView = 0x7f080012;
			public const int tipContent = 0x7f080013;
			public const int tipLayout = 0x7f080014;
			public const int tipTitle = 0x7f080015;
			public const int userTicket = 0x7f080016;
		}

		public partial class Layout
		{
			public const int activity_login = 0x7f0b0000;
			public const int activity_main = 0x7f0b0001;
			public const int activity_maintenance = 0x7f0b0002;
			public const int activity_register = 0x7f0b0003;
			public const int activity_settings = 0x7f0b0004;
			public const int dialog_raffleSummary = 0x7f0b0005;
		}

		public partial class String
		{
			public const int ErrorAdCannotBeSeen = 0x7f0f0000;
			public const int ErrorConnectionError = 0x7f0f0001;
			public const int ErrorDefaultError = 0x7f0f0002;
			public const int ErrorEmailAlreadyUsed = 0x7f0f0003;
			public const int ErrorPasswordAlreadyUsed = 0x7f0f0004;
			public const int ErrorPhoneNumberAlreadyUsed = 0x7f0f0005;
			public const int ErrorTechnicalError = 0x7f0f0006;
			public const int ErrorU15 = 0x7f0f0007;
			public const int ErrorU17 = 0x7f0f0008;
			public const int mainActivity_errorMessge_noAdFound = 0x7f0f0009;
			public const int mainActivity_mytickets_chances_aloneMessage = 0x7f0f000a;
			public const int mainActivity_mytickets_chances_bottomTextManyLots = 0x7f0f000b;
			public const int mainActivity_mytickets_chances_bottomTextOneLot = 0x7f0f000c;
			public const int mainActivity_mytickets_chances_topTextManyLots = 0x7f0f000d;
			public const int mainActivity_mytickets_chances_topTextOneLot = 0x7f0f000e;
			public const int mainActivity_mytickets_tickets_plural = 0x7f0f000f;
			public const int mainActivity_mytickets_tickets_single = 0x7f0f0010;
			public const int mainActivity_raffle_timeleft_days = 0x7f0f0011;
			public const int mainActivity_raffle_timeleft_hours = 0x7f0f0012;
			public const int mainActivity_raffle_timeleft_inactiveRaffle = 0x7f0f0013;
			public const int mainActivity_raffle_timeleft_minutes = 0x7f0f0014;
			public const int mainActivity_summary_defeatMessage = 0x7f0f0015;
			public const int mainActivity_summary_winnerMessage = 0x7f0f0016;
			public const int mainActivity_tipServerUrl = 0x7f0f0017;
			public const int mainActivity_tryAgainButton_ready = 0x7f0f0018;
			public const int mainActivity_tryAgainButton_stoppedRaffle = 0x7f0f0019;
			public const int registerActivity_errorMessage_aliasEmpty = 0x7f0f001a;
			public const int registerActivity_errorMessage_passwordEmpty = 0x7f0f001b;
			public const int registerActivity_errorMessage_passwordNotMatch = 0x7f0f001c;
			public const int registerActivity_errorMessage_passwordTooShort = 0x7f0f001d;
			public const int UpdateRequired = 0x7f0f001e;
		}

		public partial class Xml
		{
			public const int settings = 0x7f120000;
		}
	}
}
