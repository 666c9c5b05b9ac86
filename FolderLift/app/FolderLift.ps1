# FolderLift: Ordner oeffnen, Unterordner auflisten, analysieren, anmelden.
# FolderLift.exe startet dieses Script mit seinem eigenen Ordner als Arbeitsverzeichnis.

# Sign-in address; the browser gets ?redirect_uri=... appended. By default the sign-in
# stand-in on this machine (stubs/SignIn.ps1).
$SignInUrl = 'http://localhost:8400/authorize'

Add-Type -Path (Get-ChildItem src\*.cs).FullName
Add-Type -AssemblyName System.Windows.Forms

$form    = [Windows.Forms.Form]@{ Text = 'FolderLift'; Width = 700; Height = 500 }
$path    = [Windows.Forms.TextBox]@{ Dock = 'Top'; Text = [Environment]::GetFolderPath('UserProfile') }
$buttons = [Windows.Forms.FlowLayoutPanel]@{ Dock = 'Top'; AutoSize = $true }
$list    = [Windows.Forms.ListBox]@{ Dock = 'Fill'; IntegralHeight = $false }
$status  = [Windows.Forms.Label]@{ Dock = 'Bottom'; Height = 24 }
$form.Controls.AddRange(@($list, $buttons, $path, $status))

function Add-Button($text, $onClick) {
    $b = [Windows.Forms.Button]@{ Text = $text; AutoSize = $true }
    $b.Add_Click($onClick)
    $buttons.Controls.Add($b)
}

# Background calls these back on the UI thread: state, result, error message (null on success).
$listed = [Action[object,object,string]]{
    param($state, $result, $message)
    if ($message) { $status.Text = "Fehler: $message"; return }
    $path.Text = $state
    $list.Items.Clear()
    $list.Items.AddRange([object[]]$result)
    $status.Text = "$($result.Count) Unterordner"
}
$analyzed = [Action[object,object,string]]{
    param($state, $result, $message)
    if ($message) { $status.Text = "Fehler: $message"; return }
    $status.Text = '{0}: {1} Dateien, {2} Ordner, {3:N1} MB' -f $result.Path, $result.Files, $result.Folders, ($result.Bytes / 1MB)
}

function Open-Folder($dir) { [FolderLift.Background]::ListDirectories($dir, $dir, $listed) }

Add-Button 'Öffnen' { Open-Folder $path.Text }
Add-Button 'Analysieren' {
    $dir = if ($list.SelectedItem) { $list.SelectedItem } else { $path.Text }
    $script:cts = [Threading.CancellationTokenSource]::new()
    $status.Text = "Analyse von $dir läuft ..."
    [FolderLift.Background]::Analyze($dir, $cts.Token, $null, $analyzed)
}
Add-Button 'Abbrechen' { if ($cts) { $cts.Cancel() } }

# Sign-in: the browser is sent back to the LoopbackListener; the timer waits for it.
$okHtml    = '<html><body><h1>Angemeldet</h1><p>Sie können dieses Fenster schließen.</p></body></html>'
$errorHtml = '<html><body><h1>Anmeldung fehlgeschlagen</h1><p>Bitte in FolderLift erneut versuchen.</p></body></html>'
$timer = [Windows.Forms.Timer]@{ Interval = 250 }
$timer.Add_Tick({
    if (-not $listener.Done) { return }
    $timer.Stop()
    $code = [FolderLift.LoopbackListener]::QueryValue($listener.Query, 'code')
    $why = if ($listener.Error) { $listener.Error } else { [FolderLift.LoopbackListener]::QueryValue($listener.Query, 'error') }
    $status.Text = if ($code) { 'Angemeldet' } else { "Anmeldung fehlgeschlagen: $why" }
    $listener.Dispose()
})
Add-Button 'Anmelden' {
    $script:listener = [FolderLift.LoopbackListener]::Start($okHtml, $errorHtml, 120)
    Start-Process ($SignInUrl + '?redirect_uri=' + [Uri]::EscapeDataString("http://127.0.0.1:$($listener.Port)/"))
    $status.Text = 'Anmeldung im Browser ...'
    $timer.Start()
}

$path.Add_KeyDown({ if ($_.KeyCode -eq 'Enter') { $_.SuppressKeyPress = $true; Open-Folder $path.Text } })
$list.Add_DoubleClick({ if ($list.SelectedItem) { Open-Folder $list.SelectedItem } })
$form.Add_Shown({ Open-Folder $path.Text })
[void]$form.ShowDialog()
