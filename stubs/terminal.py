#!/usr/bin/env python3
# Stand-in for the card terminal's program, which drives a device and can't be had here. Run it in
# the program's working directory: it takes each request the program writes (under Mono the file
# literally named C:\Client\Req\intpos.001), answers a CRT with intpos.sts and a reply intpos.001
# in the directory C:\Client\Resp, approving when 003-000 is a whole number above zero, and prints
# what each CNF or NCN confirms or undoes. Usage: python3 stubs/terminal.py
import os
import time

REQUEST = 'C:\\Client\\Req\\intpos.001'
RESP = 'C:\\Client\\Resp'
transaction = 0


def write(name, lines):
    with open(os.path.join(RESP, name + '.tmp'), 'w', encoding='utf-8') as f:
        f.write(''.join('%s = %s\n' % line for line in lines + [('999-999', '0')]))
    os.replace(os.path.join(RESP, name + '.tmp'), os.path.join(RESP, name))


while True:
    time.sleep(0.5)
    if not os.path.exists(REQUEST):
        continue
    with open(REQUEST, encoding='utf-8-sig') as f:
        fields = dict((k.strip(), v.strip()) for k, v in (l.split('=', 1) for l in f if '=' in l))
    os.remove(REQUEST)
    kind = fields.get('000-000')
    print('request %s: %s' % (kind, fields), flush=True)
    if kind == 'CRT':
        echo = [(k, fields.get(k, '')) for k in ('000-000', '001-000', '002-000', '003-000')]
        write('intpos.sts', echo[:2])
        value = fields.get('003-000', '')
        if value.isdecimal() and int(value) > 0:
            transaction += 1
            reply = echo + [('009-000', '0'), ('010-000', 'REDE'), ('012-000', str(transaction)),
                            ('027-000', time.strftime('%Y%m%d%H%M%S')), ('030-000', 'Transação aprovada')]
        else:
            reply = echo + [('009-000', '1'), ('030-000', 'Transação negada: valor %r inválido' % value)]
        write('intpos.001', reply)
        print('reply %s' % reply, flush=True)
    elif kind in ('CNF', 'NCN'):
        print('transaction %s %s: 012-000 = %s' % (fields.get('001-000'),
              'confirmed' if kind == 'CNF' else 'undone', fields.get('012-000')), flush=True)
