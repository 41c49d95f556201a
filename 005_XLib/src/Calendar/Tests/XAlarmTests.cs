/*
 * Builds an iCalendar VALARM token block with trigger, action and description lines, constructs an
 * alarm from it, and traces both the token and alarm text.
 */
using XLib.Tests;
using XLib.Calendar;

namespace XLib.Calendar.Tests;

public class XAlarmTests : XTestsBase {

	[XTestMethod]
	[Preserve]
	public void AlarmSerializationTests() {
		var tok = new Token() {
			XToken.Begin($"{XCalendarKeyWords.BEGIN_VALARM}"),
			XToken.Add($"{XCalendarKeyWords.TRIGGER}:-PT15M"),
			XToken.Add($"{XCalendarKeyWords.ACTION}:DISPLAY"),
			XToken.Add($"{XCalendarKeyWords.DESCRIPTION}:Reminder"),
			XToken.End($"{XCalendarKeyWords.END_VALARM}"),
		};
		var alarm = new XAlarm(tok);

		Trace("Token");
		Trace(tok.ToString());
		Trace("Alarm");
		Trace(alarm.ToString());
	}
}
