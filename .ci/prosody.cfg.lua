-- Chat server for the game and its tests: Debian's prosody on 127.0.0.1 only.
-- Started by .ci/prosody (data, pid and log under $PROSODY_DIR, default /tmp/game-prosody).
local dir = os.getenv("PROSODY_DIR") or "/tmp/game-prosody"
run_as_root = true
daemonize = false
pidfile = dir .. "/prosody.pid"
data_path = dir .. "/data"
log = { info = dir .. "/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
modules_enabled = { "disco", "saslauth", "tls", "roster", "ping" }
modules_disabled = { "s2s" }
-- STARTTLS offered, not required: the certificate for chat.example and localhost that .ci/prosody
-- signs with the certificate authority it adds to this machine's trusted certificates
ssl = { certificate = dir .. "/chat.crt", key = dir .. "/chat.key" }
certificates = dir
-- the game enters its world and recruit rooms without configuring them first
muc_room_locking = false

-- the game logs in anonymously (ChatClient: UseAnonymousAuthorization) to its chat domain
VirtualHost "chat.example"
	authentication = "anonymous"
Component "conference.chat.example" "muc"

-- accounts with passwords (SASL PLAIN), registered by .ci/prosody
VirtualHost "localhost"
	authentication = "internal_plain"
Component "conference.localhost" "muc"
