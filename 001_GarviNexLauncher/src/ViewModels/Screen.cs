/*
 * Enumerates the two screens, Install and Update, within the view models.
 */
using System.Text.Json;

namespace GarviNex.Launcher.ViewModels;

enum Screen { Install, Update }
