local names = {"GameLuaInterface","ECChatUtility","GVoice","XGPush","GUIObjEventHandler","UISkillJoystick","UISlider","UISnapshotPoint","UISoundVolume","UIWidgetContainer","UIWrapAdjust","UIWrapContent","UnityAnalytics","WDrama"}
local found = {}
for _, n in ipairs(names) do if type(_G[n]) == "table" then found[#found + 1] = n end end
print("registered tables: " .. table.concat(found, ", "))
print(GameLuaInterface.Equals(player, player), GameLuaInterface.Equals(player, npc))
print(pcall(GameLuaInterface.AddMoveBehavior, npc, {x=0,y=0,z=0}, "fast"))
