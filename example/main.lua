-- The example's Lua side: the callbacks of the scene's jobs, and the wrapped tables in use.
net = {}
titles = { [0] = title0, title1, title2 }
local pending = { toasts = true, net = true, download = true, gps = true }

local function done(job)
    pending[job] = nil
    if next(pending) == nil then finished = true end
end

function start()
    print('sprites: icon is ' .. tostring(sprites:GetSprite('icon')) .. ', unknown is ' .. tostring(sprites:GetSprite('shield')) .. ', ' .. #sprites:GetSprites() .. ' in all')
    local tips = texts:GetText('tips', '|')
    print('texts: ' .. #tips .. ' tips: ' .. table.concat(tips, ' / ') .. ' (from ' .. #texts.texts .. ' text asset)')
    local ok, err = pcall(function() return sprites:GetSprite() end)
    print('sprites: a call without a name fails: ' .. tostring(err))
end

function onMsgEnd() print('toasts: both shown, faded and pooled') done('toasts') end
function onDelay() print('delay: called after 1 s of game time') end
function onClick(go) print('button: clicked ' .. tostring(go)) end
function onScaled() print('button scale: played to its end') end
function onDownloaded() print('download: picture downloaded') done('download') end
function onLocation(lat, lon) print('gps: at ' .. tostring(lat) .. ', ' .. tostring(lon)) done('gps') end

function onConnect(obj, code)
    print('net: connect code ' .. code)
    if code ~= 0 then done('net') end
end
function onEvent(obj, cmd, text) print('net: event ' .. cmd .. ': ' .. text) end
function onCallback(obj, cmd, code, text, callback) callback(cmd, code, text) end
function onLogin(cmd, code, text) print('net: answer to ' .. cmd .. ', code ' .. code .. ': ' .. text) done('net') end
