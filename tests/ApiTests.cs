/*
 * Integration tests that run the same three theories against four REST resources, hosting the app
 * through WebApplicationFactory and exchanging JSON over an HttpClient. Each Resources row gives
 * the route, the name of the key property, a body without a key, a changed body, and the expected
 * 404 message. Helpers build bodies and post them, and each theory deletes the rows it creates
 * before it ends.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Testing;

namespace StudentskaAPI.Tests;

// Runs against the PostgreSQL database that the setting ConnectionStrings:Fakultet names.
public class ApiTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// xUnit builds a new class instance, and so a new client, for each test case, while the
    /// factory is shared by the whole class.
    /// </summary>
    readonly HttpClient client = factory.CreateClient();

    // route, key, body without key, changed body, message of 404 (none for Zapisniks)
    public static TheoryData<string, string, string, string, string?> Resources => new()
    {
        { "api/Profesors", "id", """{"ime":"Ana","prezime":"Ilic"}""", """{"ime":"Ana","prezime":"Jovic"}""", "Profesor not found!" },
        { "api/Students", "id", """{"ime":"Marko","prezime":"Peric"}""", """{"ime":"Mirko","prezime":"Peric"}""", "Student not found!" },
        { "api/StudentPredmets", "studentPredmetId", """{"studentId":1,"predmetId":2}""", """{"studentId":1,"predmetId":3}""", "StudentPredmet not found!" },
        { "api/Zapisniks", "id", """{"studentPredmetId":1,"profesorId":1,"ocena":8}""", """{"studentPredmetId":1,"profesorId":1,"ocena":10}""", null },
    };

    /// <summary>
    /// Parses a fresh object each call and sets the key, so one template string can be reused; for
    /// example, fields {"ocena":8}, key "id" and id 5 give {"ocena":8,"id":5}.
    /// </summary>
    static JsonObject Body(string fields, string key, int id)
    {
        var body = JsonNode.Parse(fields)!.AsObject();
        body[key] = id;
        return body;
    }

    /// <summary>
    /// Returns the id from the response body rather than from the request, since the server may
    /// assign a different one.
    /// </summary>
    async Task<int> Post(string route, string key, JsonNode body)
    {
        var response = await client.PostAsJsonAsync(route, body);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        var id = (int)(await response.Content.ReadFromJsonAsync<JsonObject>())![key]!;
        Assert.EndsWith($"{route}/{id}", response.Headers.Location!.ToString());
        return id;
    }

    [Theory]
    [MemberData(nameof(Resources))]
    public async Task CreateListGetUpdateDelete(string route, string key, string fields, string changed, string? message)
    {
        // The body has no key property, so the id is known only from the server's reply.
        var id = await Post(route, key, JsonNode.Parse(fields)!);

        var all = await client.GetFromJsonAsync<JsonArray>(route);
        Assert.Contains(all!, row => (int)row![key]! == id);

        var updated = Body(changed, key, id);
        var put = await client.PutAsJsonAsync($"{route}/{id}", updated);
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
        var stored = await client.GetFromJsonAsync<JsonObject>($"{route}/{id}");
        // Requires the GET to return the same properties with equal values as the PUT body, key
        // included.
        Assert.True(JsonNode.DeepEquals(updated, stored));

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{route}/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{route}/{id}")).StatusCode);
    }

    [Theory]
    [MemberData(nameof(Resources))]
    public async Task UnknownIdAndOtherBodyId(string route, string key, string fields, string changed, string? message)
    {
        // The id -1 is expected to match no row, so all three calls must give 404.
        var responses = new[]
        {
            await client.GetAsync($"{route}/-1"),
            await client.PutAsJsonAsync($"{route}/-1", Body(changed, key, -1)),
            await client.DeleteAsync($"{route}/-1"),
        };
        foreach (var response in responses)
        {
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            // The Zapisniks row passes null, so only its status code is checked.
            if (message != null)
            {
                Assert.Equal(message, (string?)(await response.Content.ReadFromJsonAsync<JsonObject>())!["message"]);
            }
        }

        // The route id 1 and the body key 2 differ, which must give 400 whether or not either row
        // exists.
        var other = await client.PutAsJsonAsync($"{route}/1", Body(fields, key, 2));
        Assert.Equal(HttpStatusCode.BadRequest, other.StatusCode);
    }

    [Theory]
    [MemberData(nameof(Resources))]
    public async Task PostWithTakenIdGetsNextFreeId(string route, string key, string fields, string changed, string? message)
    {
        var first = await Post(route, key, JsonNode.Parse(fields)!);
        // Several at once, so that they race for the same next id
        var others = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Post(route, key, Body(fields, key, first))));
        // All eight posts reuse first's id, which is already taken; distinct results show that
        // each one got its own id.
        Assert.Equal(others.Length, others.Distinct().Count());

        var all = await client.GetFromJsonAsync<JsonArray>(route);
        // The highest key in the table must be one handed out here; for example, first 5 and
        // others 6 to 13 give 13 on both sides.
        Assert.Equal(all!.Max(row => (int)row![key]!), others.Max());

        foreach (var id in others.Append(first))
        {
            // Cleanup of all nine rows, with status codes left unchecked.
            await client.DeleteAsync($"{route}/{id}");
        }
    }
}
