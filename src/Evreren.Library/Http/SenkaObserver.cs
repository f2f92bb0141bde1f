/*
 * Polls a JSON results page once a minute and pushes the attacker and defender totals for one
 * named field to subscribers. Start reads the address from SenkaConfig and does nothing when it is
 * empty. Each tick runs GetSenkaAsync, and its null results, from a missing field or a failed
 * request, are dropped before they reach the subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Threading.Tasks;

namespace Evreren.Library.Http;

/// <summary>
/// 戦果ページ（[{"FieldName":"長篠合戦","Attacker":12345,"Defenseer":6789}, ...]）を毎分読み、合戦場の両軍の戦果を通知する
/// </summary>
public class SenkaObserver
{
    private static readonly HttpClient Client = new();

    private readonly Subject<(int attackerSenka, int defenseerSenka)> _GetFromWebSubject = new();

    public IObservable<(int attackerSenka, int defenseerSenka)> GetFromWebObservable => this._GetFromWebSubject.AsObservable();

    public void Start(string fieldName)
    {
        var url = SenkaConfig.Get().Url;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        // Timer fires at once and then every minute. Concat starts each fetch only after the
        // previous one finishes, so slow responses queue instead of overlapping.
        Observable
            .Timer(TimeSpan.Zero, TimeSpan.FromMinutes(1))
            .Select(_ => Observable.FromAsync(() => GetSenkaAsync(url, fieldName)))
            .Concat()
            .Where(senka => senka != null)
            .Subscribe(senka => this._GetFromWebSubject.OnNext(senka!.Value));
    }

    private static async Task<(int, int)?> GetSenkaAsync(string url, string fieldName)
    {
        try
        {
            var fields = await Client.GetFromJsonAsync<List<Field>>(url);
            var field = fields?.FirstOrDefault(v => v.FieldName == fieldName);
            // The first entry whose name matches exactly wins. A null list, or a page that lists
            // only other fields, gives null.
            return field == null ? null : (field.Attacker, field.Defenseer);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            // These errors become null so that one bad minute does not end the timer subscription.
            return null;
        }
    }

    /// <summary>
    /// Property names match the page's JSON keys and bind through the record's constructor.
    /// </summary>
    private record Field(string FieldName, int Attacker, int Defenseer);
}
