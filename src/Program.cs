using StudentskaAPI.Models;

var builder = WebApplication.CreateBuilder(args);

// Add services to the container.
builder.Services.AddControllers();
FakultetContext.ConnectionString = builder.Configuration.GetConnectionString("Fakultet");

var app = builder.Build();

// Creates the tables when the database has none.
new FakultetContext().Database.EnsureCreated();

app.MapControllers();

app.Run();
