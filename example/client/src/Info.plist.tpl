<?xml version="1.0" encoding="UTF-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
<dict>
	<key>CFBundleName</key>
	<string>DISPLAYNAME</string>
	<key>WindowHandle</key>
	<string>APPWNDHANDLE</string>
	<key>CFBundleShortVersionString</key>
	<string>SHORTVERSION</string>
	<key>CFBundleVersion</key>
	<string>LONGVERSION</string>
</dict>
</plist>
