/*
 * Unit tests for the seating feature: they check the TableSeat value (the empty-seat sentinel, Id
 * and CSV encoding, number and letter formatting, equality and sort order), the static choice of
 * seating action text in SeatingModel, and that the seating display's scroll step grows with the
 * seconds allowed per line. RunTests builds a fresh instance and runs it on a background thread.
 * The constructor reads the seating model from the running application, so an instance can only be
 * built while the app is a RalleDexApp. Each check writes a label with WriteLine and then asserts
 * against a fixed expected value.
 */
using XLib;
using XLib.Tests;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay;


namespace BrameVan.BlindsAreUp.Tests; 
public class SeatingTests : XTestsBase
{
    public readonly SeatingModel Seating;

    /// <summary>
    /// The optional name prefix is passed straight to Run, and the tests run on a background thread
    /// rather than on the caller's thread.
    /// </summary>
    public static void RunTests( string testNamesStartingWith = null,  bool showTestResults = true )  =>
        XObject.PostToBackgroundThread( () => new SeatingTests { ShowTestResults = showTestResults }.Run( testNamesStartingWith ) );

    /// <summary>
    /// Reads the live seating model from the running app, so the application must be an
    /// RalleDexApp before the tests are built.
    /// </summary>
    public SeatingTests()  =>
        Seating = ((RalleDexApp) XPlatform.Application).BlindsModel.Seating;

    [XTestMethod]
    [Preserve]
    public void Seating01_TableSeat()
    {
        // The NoSeat sentinel must show Id 0, have no CSV field and print "No Seat" whether or not
        // a table format is given.
        WriteLine( "TableSeat.NoSeat" );
        AssertEqual( TableSeat.NoSeat.Id, 0, "Id" );
        AssertEqual( TableSeat.NoSeat.IsNoSeat, true, "IsNoSeat" );
        AssertEqual( TableSeat.NoSeat.CsvField, null, "CsvField" );
        AssertEqual( TableSeat.NoSeat.ToString(), "No Seat", "ToString()" );
        AssertEqual( TableSeat.NoSeat.ToString( TableIndexFormat.Numbers ), "No Seat", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( TableSeat.NoSeat.ToString( TableIndexFormat.Letters ), "No Seat", "ToString(TableIndexFormat.Letters)" );

        // A default-constructed seat must match NoSeat in every property and compare equal to it
        // under both == and !=.
        var ts = new TableSeat();
        WriteLine( "new TableSeat()" );
        AssertEqual( ts.Id, 0, "Id" );
        AssertEqual( ts.IsNoSeat, true, "IsNoSeat" );
        AssertEqual( ts.CsvField, null, "CsvField" );
        AssertEqual( ts.ToString(), "No Seat", "ToString()" );
        AssertEqual( ts.ToString( TableIndexFormat.Numbers ), "No Seat", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( ts.ToString( TableIndexFormat.Letters ), "No Seat", "ToString(TableIndexFormat.Letters)" );
        AssertTrue( ts == TableSeat.NoSeat, "== TableSeat.NoSeat" );
        AssertFalse( ts != TableSeat.NoSeat, "!= TableSeat.NoSeat" );

        // The expected Ids fit table × 100 + seat: (1, 1) gives 101, and CsvField is that Id as
        // text. The letter format turns table 1 into A.
        var t1 = new TableSeat( 1, 1 );
        WriteLine( "new TableSeat(1, 1)" );
        AssertEqual( t1.Id, 101, "Id" );
        AssertEqual( t1.IsNoSeat, false, "IsNoSeat" );
        AssertEqual( t1.CsvField, "101", "CsvField" );
        AssertEqual( t1.ToString(), "1-1", "ToString()" );
        AssertEqual( t1.ToString( TableIndexFormat.Numbers ), "1-1", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( t1.ToString( TableIndexFormat.Letters ), "A-1", "ToString(TableIndexFormat.Letters)" );
        AssertFalse( t1 == TableSeat.NoSeat, "== TableSeat.NoSeat" );
        AssertTrue( t1 != TableSeat.NoSeat, "!= TableSeat.NoSeat" );

        // Table 26 is the last table with a single letter, Z. The seat number keeps its two digits
        // in the Id, giving 2610.
        var t26 = new TableSeat( 26, 10 );
        WriteLine( "new TableSeat(26, 10)" );
        AssertEqual( t26.Id, 2610, "Id" );
        AssertEqual( t26.CsvField, "2610", "CsvField" );
        AssertEqual( t26.ToString(), "26-10", "ToString()" );
        AssertEqual( t26.ToString( TableIndexFormat.Numbers ), "26-10", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( t26.ToString( TableIndexFormat.Letters ), "Z-10", "ToString(TableIndexFormat.Letters)" );

        // Letter form runs past Z like spreadsheet columns: table 27 is "AA", and table 676 is
        // "YZ" ("ZZ" is 702), while the number form stays plain.
        var t27 = new TableSeat( 27, 1 );
        WriteLine( "new TableSeat(27, 1)" );
        AssertEqual( t27.Id, 2701, "Id" );
        AssertEqual( t27.CsvField, "2701", "CsvField" );
        AssertEqual( t27.ToString(), "27-1", "ToString()" );
        AssertEqual( t27.ToString( TableIndexFormat.Numbers ), "27-1", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( t27.ToString( TableIndexFormat.Letters ), "AA-1", "ToString(TableIndexFormat.Letters)" );

        // Table 676 is 26 × 26, and the expected Id 67610 shows the table part growing past two
        // digits.
        var t676 = new TableSeat( 676, 10 );
        WriteLine( "new TableSeat(676, 10)" );
        AssertEqual( t676.Id, 67610, "Id" );
        AssertEqual( t676.CsvField, "67610", "CsvField" );
        AssertEqual( t676.ToString(), "676-10", "ToString()" );
        AssertEqual( t676.ToString( TableIndexFormat.Numbers ), "676-10", "ToString(TableIndexFormat.Numbers)" );
        AssertEqual( t676.ToString( TableIndexFormat.Letters ), "YZ-10", "ToString(TableIndexFormat.Letters)" );

        // The nine seats cover tables 5 to 7 and seats 1 to 3 in mixed order, so neither end of
        // the list starts where sorting will put it.
        var list = new List<TableSeat> { new TableSeat( 6, 2 ), new TableSeat( 7, 3 ), new TableSeat( 5, 1 ), new TableSeat( 5, 3 ), new TableSeat( 7, 2 ), new TableSeat( 6, 1 ), new TableSeat( 7, 1 ), new TableSeat( 6, 3 ), new TableSeat( 5, 2 ) };

        WriteLine( "List of seats, unordered: " + String.Join( ", ", list ) );
        AssertEqual( list[ 0 ].ToString(), "6-2", "First seat" );
        AssertEqual( list[ list.Count - 1 ].ToString(), "5-2", "Last seat" );

        // List.Sort uses TableSeat's own comparison. The expected ends, 5-1 first and 7-3 last,
        // fit ordering by table and then by seat, which is also ascending Id.
        list.Sort();

        WriteLine( "List of seats, sorted: " + String.Join( ", ", list ) );
        AssertEqual( list[ 0 ].ToString(), "5-1", "First seat" );
        AssertEqual( list[ list.Count - 1 ].ToString(), "7-3", "Last seat" );
    }

    [XTestMethod]
    [Preserve]
    public void Seating02_SeatingActionText()
    {
        var mySeat = new TableSeat( 1, 3 );
        var nextRandomSeat = new TableSeat( 1, 7 );

        // With no current seat and no tentative seat, the next random seat becomes the effective
        // new seat, and the text uses its long form.
        TestGetSeatingActionText( TableSeat.NoSeat, false, null, nextRandomSeat, false, true, false, false, nextRandomSeat, $"Take Next Random Seat: {nextRandomSeat.ToLongString()}" );
        // A seated player with no tentative seat stays put, so the effective new seat must be null
        // and the text uses the short form.
        TestGetSeatingActionText( mySeat, false, null, nextRandomSeat, false, true, false, false, null, $"Stay in Seat: {mySeat}" );
        // When a knockout is undone for a player with no current seat, the tentative seat wins
        // over the random one, and the player returns to it.
        TestGetSeatingActionText( TableSeat.NoSeat, false, mySeat, nextRandomSeat, false, true, false, true, mySeat, $"Return to Seat: {mySeat.ToLongString()}" );
        // A reserved seat in a tournament, while the player is being removed, gives the reserved
        // variant of the stay text and no new seat.
        TestGetSeatingActionText( mySeat, true, null, nextRandomSeat, true, false, true, false, null, $"Stay in Reserved Seat: {mySeat}" );


        void TestGetSeatingActionText( TableSeat currentPlayerSeat, bool isReservedSeat, TableSeat? tentativeNewSeat, TableSeat nextRandomSeat, bool isInTournament, bool isAddOrReEntryOrRebuy, bool isRemovingPlayer, bool isUndoKnockout, TableSeat? expectedEffectiveNewSeat, string expectedActionText )
        {
            WriteLine( $"currentPlayerSeat='{currentPlayerSeat}', tentativeNewSeat='{tentativeNewSeat?.ToString() ?? "null"}', nextRandomSeat='{nextRandomSeat}', isInTournament={isInTournament}, isAddOrReEntryOrRebuy={isAddOrReEntryOrRebuy}, isRemovingPlayer={isRemovingPlayer}, isUndoKnockout={isUndoKnockout}" );

            // The ninth argument is true in every case. A non-null return is an error message, and
            // the out values are checked only when no error comes back.
            var errorString = SeatingModel.GetSeatingActionText(
                currentPlayerSeat, isReservedSeat, tentativeNewSeat, nextRandomSeat,
                isInTournament, isAddOrReEntryOrRebuy, isRemovingPlayer, isUndoKnockout,
                true, out var effectiveNewSeat, out var actionText );

            if( errorString != null ) {
                WriteLine( "GetEffectiveSeatingActionText() returned unexpected error:" );
                FailActualExpected( errorString, null );
            }
            else {
                AssertEqual( effectiveNewSeat, expectedEffectiveNewSeat, "Effective New Seat" );
                AssertEqual( actionText, expectedActionText, "Action Text" );
            }
        }
    }

    [XTestMethod]
    [Preserve]
    public void Seating03_SeatingScrollSpeeds()
    {
        // maxSecondsForLine is set once and stays 5, while nine line heights from 10 to 50 in
        // steps of 5 are tried.
        for( int lineHeight = 10, maxSecondsForLine = 5;  lineHeight <= 50;  lineHeight += 5 ) {
            WriteLine( $"lineHeight {lineHeight}" );
            // Because prev starts at 0, the first yDelta for each height must already be positive.
            int prev = 0;

            for( int secondsForLine = 1;  secondsForLine <= maxSecondsForLine;  secondsForLine++ ) {
                int yDelta = SeatingDisplayView.GetYDelta( lineHeight, secondsForLine );
                // For a fixed line height, each extra second per line must give a strictly larger
                // yDelta than the one before.
                Assert( yDelta > prev, $"yDelta ({yDelta}) > {prev}" );
                prev = yDelta;
            }
        }
    }
}
