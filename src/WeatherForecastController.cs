/*
 * Declares an empty controller routed at /WeatherForecast, which has no actions.
 */
using Microsoft.AspNetCore.Mvc;

namespace StudentskaAPI.Controllers;

[ApiController]
[Route("[controller]")]
public class WeatherForecastController : ControllerBase
{
}
