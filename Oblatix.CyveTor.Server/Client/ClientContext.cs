/*
 * Carries the time the client reported for the current request.
 */
using System;

namespace Oblatix.CyveTor.Server.Client;

public record ClientContext(DateTimeOffset Time);
