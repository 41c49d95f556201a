/*
 * Turns the blinds model into one JSON string and hands that string to HTTP requests.
 * RebuildBlindsJson builds the whole document outside the lock and only swaps the stored string
 * under it, so a request waits at most for that swap. ProcessRequest reads the stored string and
 * builds it itself only when none exists yet.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using XLib;
using XLib.Net;
using XLib.Net.NetCoreServer;

namespace BrameVan.BlindsAreUp.Models.TourneyServer
{
    /// <summary>
    /// Serves /blinds.json: the tourney's current state and blinds structure for the player web
    /// page. The JSON is rebuilt ahead of requests (TourneyWebServer's timer calls
    /// RebuildBlindsJson) so a request only hands out the last copy.
    /// </summary>
    public class ServiceBlindsJson
    {
        readonly XBlindsModel _blindsModel;
        /// <summary>
        /// Guards _blindsJson, which the rebuild writes and request handling reads.
        /// </summary>
        readonly object _lock = new object();
        /// <summary>
        /// Null until the first successful rebuild; a failed rebuild leaves the previous text in
        /// place.
        /// </summary>
        string _blindsJson;

        public ServiceBlindsJson(XBlindsModel blindsModel)
        {
            _blindsModel = blindsModel;
        }

        public void RebuildBlindsJson()
        {
            try
            {
                var schedule = _blindsModel.BlindSchedule;
                var levels = new List<object>();
                // Levels run from 1 to LevelCount inclusive. Levels with no blind are left out, so
                // the array can be shorter than LevelCount.
                for (int level = 1; level <= _blindsModel.LevelCount; level++)
                {
                    XBlind blind = schedule.GetBlind(level);
                    if (blind == null)
                        continue;
                    levels.Add(new
                    {
                        level = blind.Level,
                        blinds = blind.getBlindsTextSingleLine(),
                        length = blind.LevelLengthString,
                        hasBreak = blind.HasBreak,
                    });
                }

                // The anonymous-type member names become the JSON keys as written; a missing
                // current or next blind serializes as null.
                string json = JsonSerializer.Serialize(new
                {
                    title = schedule.Name,
                    running = _blindsModel.Running,
                    level = _blindsModel.CurrentLevel,
                    isOnBreak = _blindsModel.IsOnBreak,
                    timeText = _blindsModel.CurrentTimeText,
                    blinds = _blindsModel.getCurrentBlind()?.getBlindsTextSingleLine(),
                    nextBlinds = _blindsModel.getNextBlind()?.getBlindsTextSingleLine(),
                    levels,
                });

                lock (_lock)
                    _blindsJson = json;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers are not interrupted and
                // requests keep the last good JSON.
                XLog.Error(ex);
            }
        }

        public HttpResponse ProcessRequest(SimpleWebSession session, HttpRequest request)
        {
            string json;
            lock (_lock)
                json = _blindsJson;

            // Happens before the first rebuild has stored a result, or when every rebuild so far
            // has failed; the request thread then builds the JSON itself.
            if (json == null)
            {
                RebuildBlindsJson();
                lock (_lock)
                    json = _blindsJson;
            }

            // Still null means the rebuild just failed, so the client gets a 503 instead of an
            // empty body.
            if (json == null)
                return session.Response.MakeErrorResponse(503, "Error: Blinds not available", "text/plain");

            return session.Response.MakeGetResponse(json, "application/json; charset=UTF-8");
        }
    }
}
