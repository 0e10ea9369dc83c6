// Setup wizard helpers: global functions the razor pages call through JS interop or inline handlers.

// Icon nodes taken from the npm package lucide 1.67.0 (ISC licence); only the icons the setup pages use.
var SETUP_ICONS = {
  "alert-triangle": '<path d="m21.73 18-8-14a2 2 0 0 0-3.48 0l-8 14A2 2 0 0 0 4 21h16a2 2 0 0 0 1.73-3"/><path d="M12 9v4"/><path d="M12 17h.01"/>',
  "arrow-left": '<path d="m12 19-7-7 7-7"/><path d="M19 12H5"/>',
  "database": '<ellipse cx="12" cy="5" rx="9" ry="3"/><path d="M3 5V19A9 3 0 0 0 21 19V5"/><path d="M3 12A9 3 0 0 0 21 12"/>',
  "users": '<path d="M16 21v-2a4 4 0 0 0-4-4H6a4 4 0 0 0-4 4v2"/><path d="M16 3.128a4 4 0 0 1 0 7.744"/><path d="M22 21v-2a4 4 0 0 0-3-3.87"/><circle cx="9" cy="7" r="4"/>',
  "globe": '<circle cx="12" cy="12" r="10"/><path d="M12 2a14.5 14.5 0 0 0 0 20 14.5 14.5 0 0 0 0-20"/><path d="M2 12h20"/>',
  "ethernet-port": '<path d="M10 8v1"/><path d="M14 8v1"/><path d="M18 8v1"/><path d="M19 17a2 2 0 00-1.765 1.059l-.47.882A2 2 0 0115 20H9a2 2 0 01-1.765-1.059l-.47-.882A2 2 0 005 17H4a2 2 0 01-2-2V6a2 2 0 012-2h16a2 2 0 012 2v9a2 2 0 01-2 2z"/><path d="M6 8v1"/>',
  "lock": '<rect width="18" height="11" x="3" y="11" rx="2" ry="2"/><path d="M7 11V7a5 5 0 0 1 10 0v4"/>',
  "monitor-check": '<path d="m9 10 2 2 4-4"/><rect width="20" height="14" x="2" y="3" rx="2"/><path d="M12 17v4"/><path d="M8 21h8"/>',
  "user-cog-2": '<path d="m14.305 19.53.923-.382"/><path d="m15.228 16.852-.923-.383"/><path d="m16.852 15.228-.383-.923"/><path d="m16.852 20.772-.383.924"/><path d="m19.148 15.228.383-.923"/><path d="m19.53 21.696-.382-.924"/><path d="M2 21a8 8 0 0 1 10.434-7.62"/><path d="m20.772 16.852.924-.383"/><path d="m20.772 19.148.924.383"/><circle cx="10" cy="8" r="5"/><circle cx="18" cy="18" r="3"/>'
};

// Draws an inline <svg> into every <i data-lucide="NAME">. The <svg> goes inside the <i> rather than
// replacing it, so the element Blazor rendered stays in place and later renders can still update it.
// An element already drawn for the same name, size and colour is skipped, so calling this after every
// render is cheap; unknown names are left alone.
function createLucideIcons() {
  var icons = document.querySelectorAll("i[data-lucide]");
  for (var i = 0; i < icons.length; i++) {
    var el = icons[i];
    var name = el.getAttribute("data-lucide");
    var body = Object.prototype.hasOwnProperty.call(SETUP_ICONS, name) ? SETUP_ICONS[name] : null;
    if (!body) continue;
    var width = parseFloat(el.getAttribute("data-size") || el.getAttribute("width")) || 24;
    var height = parseFloat(el.getAttribute("data-size") || el.getAttribute("height")) || width;
    var color = el.getAttribute("data-color") || el.getAttribute("color") || "";
    var key = name + "|" + width + "|" + height + "|" + color;
    if (el.getAttribute("data-lucide-drawn") === key) continue;
    el.innerHTML = '<svg xmlns="http://www.w3.org/2000/svg" width="' + width + '" height="' + height +
      '" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round"' +
      ' stroke-linejoin="round" class="lucide lucide-' + name + '" aria-hidden="true">' + body + '</svg>';
    // Set as a style, not as the stroke attribute, so values like var(--yellow-900) work.
    el.style.color = color === "currentColor" ? "" : color;
    el.setAttribute("data-lucide-drawn", key);
  }
}

var loadingTimer = null;
var loadingTarget = null;

// Shows the loading overlay for three seconds; a second call restarts the three seconds.
function load3Seconds() {
  var target = document.getElementById("loadingContainer") || document.body;
  if (!target) return;
  if (loadingTimer) clearTimeout(loadingTimer);
  if (loadingTarget && loadingTarget !== target) loadingTarget.classList.remove("is-loading");
  loadingTarget = target;
  target.classList.add("is-loading");
  loadingTimer = setTimeout(function () {
    target.classList.remove("is-loading");
    loadingTimer = null;
    loadingTarget = null;
  }, 3000);
}

// Switches every password field on the page between hidden and readable text, all the same way.
function showPassword() {
  var inputs = document.querySelectorAll("input.password-input");
  if (!inputs.length) return;
  var type = inputs[0].type === "password" ? "text" : "password";
  for (var i = 0; i < inputs.length; i++) inputs[i].type = type;
}
