public partial class JalviRo
{
    //
    // Summary:
    //     Callback delegate description:
    //     Delegates provide operation result as GSErrorDescription type.
    //
    // Parameters:
    //   operationResult:
    //     operation result
    //
    //   player_ratings:
    //     operation results dictionary with player rating for selected criteria.
    //
    //   player_positions:
    //     dictionary with player position in the table between other players for selected
    //     rating
    public delegate void GetPlayerRatingsCallback(GSErrorDescription operationResult, System.Collections.Generic.Dictionary<RatingTypeAndDuration, int> player_ratings, System.Collections.Generic.Dictionary<RatingTypeAndDuration, int> player_positions);

    //
    // Summary:
    //     Notification that CheckReceipt operation has succeded or failed.
    //     Delegates provide operation result as GSErrorDescription type.
    public delegate void CheckReceiptCallback(GSErrorDescription operationResult, string transaction_id);
}
